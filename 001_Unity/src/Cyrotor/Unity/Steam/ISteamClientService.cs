namespace Cyrotor.Unity.Steam
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The notifications Steam sends to the user's client.
	/// </summary>
	public interface ISteamClientService : IService
	{
		event EventHandler<P2PSessionConnectFailEventArgs> ClientP2PSessionConnectFail;

		event EventHandler<P2PSessionRequestEventArgs> ClientP2PSessionRequest;
	}
}
