/*
 * Declares the game server's Steam service as a framework service made only of events: connection
 * failure, connection, disconnection and peer-to-peer session requests, which share their argument
 * type with the client service's request.
 */
namespace Cyrotor.Unity.Steam
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The notifications Steam sends to the game server.
	/// </summary>
	public interface ISteamServerService : IService
	{
		event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

		event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

		event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;

		event EventHandler<P2PSessionRequestEventArgs> ServerP2PSessionRequest;
	}
}
