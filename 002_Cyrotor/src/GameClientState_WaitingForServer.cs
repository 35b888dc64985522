/*
 * Waits for the Steam game server ID before connecting. Single-player sessions go straight to the
 * connecting state. Otherwise Begin asks the lobby for its game server ID, stores it if valid, and
 * starts a 60-second timeout coroutine. Run posts the connecting state as soon as the session
 * holds a valid server ID and ticks the timeout on each call. When the timeout expires, the client
 * disconnects with a timed-out reason.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Session;

public class GameClientState_WaitingForServer : GameClientState
{
	private const float Timeout = 60f;

	private Coroutine timeoutCoroutine;

	public GameClientState_WaitingForServer(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameClientState_WaitingForServer");
		Diagnostics.Progress.SetProgress(0.1f, "%GameClientStateWaitingForServer", "NETWORKING");
		if (GameClient.Session.SessionMode == SessionMode.Single)
		{
			GameClient.OnSteamGameServerReady();
			GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[0]);
			return;
		}
		ISteamMatchMakingService service = Services.GetService<ISteamMatchMakingService>();
		service.SteamMatchMaking.GetLobbyGameServer(GameClient.Session.SteamIDLobby, out var _, out var _, out var puSteamIDGameServer);
		// If the lobby reports no valid server, the session's ID is left as it was and Run keeps
		// checking it on every call.
		if (puSteamIDGameServer != null && puSteamIDGameServer.IsValid)
		{
			GameClient.Session.SteamIDServer = puSteamIDGameServer;
		}
		timeoutCoroutine = Coroutine.StartCoroutine(RunTimeoutAsync(60f));
	}

	public override void Run()
	{
		base.Run();
		if (GameClient.Session.SteamIDServer != null && GameClient.Session.SteamIDServer.IsValid)
		{
			Diagnostics.Log("GameClientState_WaitingForServer, Steam server is valid ({0}).", GameClient.Session.SteamIDServer.ToString());
			GameClient.OnSteamGameServerReady();
			GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[0]);
		}
		// In single-player, Begin returns before creating the coroutine, so this null check keeps
		// Run from failing.
		if (timeoutCoroutine != null && !timeoutCoroutine.IsFinished)
		{
			timeoutCoroutine.Run();
		}
	}

	public IEnumerator RunTimeoutAsync(float duration)
	{
		yield return Coroutine.WaitForSeconds(duration);
		Diagnostics.LogWarning("[Net] Timeout. Cannot retrieve game server's SteamID.");
		GameClient.Disconnect(GameDisconnectionReason.TimedOut);
	}
}
