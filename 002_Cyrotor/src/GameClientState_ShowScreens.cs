/// <summary>
/// Swaps the loading screen for the in-game GUI. Once Run sees the loading screen hidden and the
/// world screen visible, it moves to GameClientState_DealWithGameEndingConditions.
/// </summary>
public class GameClientState_ShowScreens : GameClientState
{
	IGuiService guiService;

	public GameClientState_ShowScreens(GameClient gameClient)
		: base(gameClient)
	{
		// Orders can be processed while the client is in this state.
		this.CanProcessOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(new object[0]);

		Cyrotor.Diagnostics.Log("GameClientState_ShowScreens.");

		this.guiService = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		Cyrotor.Diagnostics.Assert(this.guiService != null);

		// The swap happens only if the loading screen is still visible; otherwise the panels are
		// left as they are and Run simply checks their visibility.
		if (this.guiService.GetGuiPanel<LoadingScreen>().IsVisible == true)
		{
			this.guiService.GetGuiPanel<LoadingScreen>().Hide();
			this.guiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
			this.guiService.GetGuiPanel<GameOverlayPanel>().Show(new object[0]);
			this.guiService.GetGuiPanel<InGameConsolePanel>().Load();
		}
	}

	public override void Run()
	{
		base.Run();

		if (this.guiService.GetGuiPanel<LoadingScreen>().IsVisible == false && this.guiService.GetGuiPanel<GameWorldScreen>().IsVisible == true)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_DealWithGameEndingConditions));
		}
	}
}
