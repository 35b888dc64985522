using Cyrotor;

/// <summary>
/// The game is created on this computer: the local player takes its empire's controller, and the
/// client tells the server it is ready and waits for the first turn.
/// </summary>
public class GameClientState_GameLaunched : GameClientState
{
	public GameClientState_GameLaunched(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("GameClientState_GameLaunched.");
		this.GameClient.BindPlayerController();
		this.GameClient.PostStateChange(typeof(GameClientState_GameLaunchedAndReady));
	}
}
