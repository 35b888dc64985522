namespace Cyrotor.Unity.Steam
{
	using System;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The Steam client as a whole: whether it runs, its overlay, and the requests it forwards.
	/// </summary>
	public interface ISteamService : IService
	{
		event EventHandler<SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;

		event EventHandler<SteamShutdownEventArgs> SteamShutdown;

		bool IsSteamRunning { get; }

		void ActivateGameOverlayToWebPage(string url);
	}
}
