/*
 * Extends the framework tooltip manager so that cursor tooltips anchor on the game world screen.
 * The screen reference is fetched when the GUI scene loads and cleared when it unloads, so the
 * anchor getters may only be called while a scene is loaded.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiTooltipManager : global::Cyrotor.Unity.Gui.GuiTooltipManager, global::Cyrotor.Unity.Gui.IGuiTooltipService, global::Cyrotor.Unity.Framework.IService, global::IGuiTooltipService
{
	public AgeTransform GetCursorTooltipAnchor()
	{
		Diagnostics.Assert(this.gameWorldScreen != null);
		return this.gameWorldScreen.GetTooltipAnchor();
	}

	public AgeTooltipAnchorMode GetCursorTooltipAnchorMode()
	{
		Diagnostics.Assert(this.gameWorldScreen != null);
		return this.gameWorldScreen.GetTooltipAnchorMode();
	}

	protected override void OnGuiSceneLoaded()
	{
		base.OnGuiSceneLoaded();
		this.gameWorldScreen = base.GuiService.GetGuiPanel<GameWorldScreen>();
		Diagnostics.Assert(this.gameWorldScreen != null);
	}

	protected override void OnGuiSceneUnloaded()
	{
		base.OnGuiSceneUnloaded();
		this.gameWorldScreen = null;
	}

	private GameWorldScreen gameWorldScreen;
}
