using Cyrotor;

/// <summary>
/// The game exists on the server: it binds the server's and the AI's player controllers, answers
/// the clients that ask for it, and begins the first turn once every client has launched it.
/// </summary>
public class GameServerState_GameLaunchedAndReady : GameServerState
{
	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameServerState_GameLaunchedAndReady.");
		this.GameServer.BindPlayerControllers();
		this.GameServer.Session.SetLobbyData("_GameInProgress", true, true);
	}

	public override void Run()
	{
		base.Run();
		this.RespondToDownloadGameRequests();
		// The host's own client must be in the game before the turn begins.
		if (this.GameServer.GameClientConnections.ContainsKey((ulong)this.GameServer.SteamIDUser) && this.VerifyGameClientStateSynchronization<GameClientState_GameLaunchedAndReady>())
		{
			this.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin), new object[0]);
		}
	}
}
