/// <summary>
/// Creates or waits for the game instance behind a loading screen, then moves to
/// GameClientState_GameLaunched once it exists. A non-hosting client starts creation itself, while
/// a host only waits, or moves on directly if the game already exists. Completion arrives through
/// the game service's CreateGameComplete event, which Begin subscribes and End unsubscribes, so End
/// relies on gameService having been set in Begin.
/// </summary>
public class GameClientState_LaunchGame : GameClientState
{
	/// <summary>
	/// Kept so that End can detach the same event handlers Begin attached.
	/// </summary>
	Cyrotor.Unity.Game.IGameService gameService;

	public GameClientState_LaunchGame(GameClient gameClient)
		: base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		// The incoming parameters are not forwarded; the base receives an empty array instead.
		base.Begin(new object[0]);

		Cyrotor.Diagnostics.Log("GameClientState_LaunchGame.");

		IGuiService guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		if (guiService != null)
		{
			guiService.Show(typeof(LoadingScreen), new object[0]);

			Cyrotor.Diagnostics.Progress.SetProgress(0.05f, "%GameClientStateLoadGame");
		}

		IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.AddKey("Loading");
		}

		IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		endTurnService.ChangeEndTurnTime(-1, 0);

		// The lobby value names a DumpingMethod member and defaults to "Binary"; Enum.Parse throws
		// on a name that matches no member.
		GameManager.DumpingMethod = (Cyrotor.Unity.Game.DumpingMethod)System.Enum.Parse(typeof(Cyrotor.Unity.Game.DumpingMethod), this.GameClient.Session.GetLobbyData<string>("DumpingMethod", "Binary"));
		Cyrotor.Diagnostics.Log("[Dump] GameManager.DumpingMethod = {0}", GameManager.DumpingMethod);

		this.gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;
		this.gameService.CreateGameProgressChange += this.GameService_CreateGameProgressChange;

		// A host does not call CreateGame here; it either finds the game already created or waits
		// for the game server.
		if (this.GameClient.Session.IsHosting)
		{
			if (this.GameClient.Game != null)
			{
				Cyrotor.Diagnostics.LogWarning("The game was launched already.");
				this.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
			}
			else
			{
				Cyrotor.Diagnostics.Log("Waiting for the game server to launch the game...");
			}
		}
		else
		{
			this.gameService.CreateGame();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);

		this.gameService.CreateGameComplete -= this.GameService_CreateGameComplete;
		this.gameService.CreateGameProgressChange -= this.GameService_CreateGameProgressChange;

		IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey("Loading");
		}
	}

	void GameService_CreateGameComplete(object sender, Cyrotor.Unity.Game.CreateGameCompleteEventArgs e)
	{
		// Cancellation and failure are raised as exceptions, and only a non-null Game leads to the
		// next state.
		if (e.Cancelled)
		{
			throw new System.NotImplementedException("The game creation process was canceled.");
		}

		if (e.Exception != null)
		{
			throw new System.NotImplementedException(string.Format("The game creation process has failed.\n{0}", e.Exception.ToString()));
		}

		if (e.Game != null)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
			return;
		}

		// Reached when the event reports no cancellation, no exception and no game.
		throw new System.NotImplementedException("The game creation process has failed unexpectedly.");
	}

	/// <summary>
	/// Progress events are subscribed to but have no effect.
	/// </summary>
	void GameService_CreateGameProgressChange(object sender, Cyrotor.Unity.Game.CreateGameProgressChangeEventArgs e)
	{
	}
}
