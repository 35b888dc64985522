/*
 * Acts as the in-game overlay that shows and hides a fixed set of companion panels through the GUI
 * service together with itself. OnShow shows those panels, then sets doCheckShortcut and starts
 * the CheckShortcut coroutine. OnHide clears the flag so that coroutine ends, and hides the same
 * panels instantly. Unloading a game also hides the overlay.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

public class GameOverlayPanel : GuiPlayerControllerPanel
{
	/// <summary>
	/// Shared by OnShow, OnHide and CheckShortcut; it is true only while the shortcut loop should
	/// keep polling.
	/// </summary>
	private bool doCheckShortcut;

	/// <summary>
	/// Polls the end-turn, notification and console shortcuts once per frame. OnHide clears
	/// doCheckShortcut, and the loop exits on its next check.
	/// </summary>
	private IEnumerator CheckShortcut()
	{
		while (this.doCheckShortcut)
		{
			this.GuiService.GetGuiPanel<EndTurnPanel>().CheckShortcut();
			this.GuiService.GetGuiPanel<NotificationListPanel>().CheckShortcut();
			this.GuiService.GetGuiPanel<InGameConsolePanel>().CheckShortcut();
			yield return null;
			continue;
		}
		yield break;
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
	}

	public override void Unbind()
	{
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.doCheckShortcut = false;
		this.GuiService.GetGuiPanel<ControlBanner>().Hide(true);
		this.GuiService.GetGuiPanel<CurrentQuestPanel>().Hide(true);
		this.GuiService.GetGuiPanel<EndTurnPanel>().Hide(true);
		this.GuiService.GetGuiPanel<NotificationListPanel>().Hide(true);
		this.GuiService.GetGuiPanel<PlayersSyncStatusPanel>().Hide(true);
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.GuiService.GetGuiPanel<ControlBanner>().Show(new object[0]);
		this.GuiService.GetGuiPanel<CurrentQuestPanel>().Show(new object[0]);
		this.GuiService.GetGuiPanel<EndTurnPanel>().Show(new object[0]);
		this.GuiService.GetGuiPanel<NotificationListPanel>().Show(new object[0]);
		ISessionService service = Services.GetService<ISessionService>();
		// The sync status panel appears only when a session exists, it is not single mode, and a
		// dumping method is set; OnHide hides it in every case.
		if (service.Session != null && service.Session.SessionMode != SessionMode.Single && GameManager.DumpingMethod != DumpingMethod.None)
		{
			this.GuiService.GetGuiPanel<PlayersSyncStatusPanel>().Show(new object[0]);
		}
		// Set before the coroutine starts, because CheckShortcut tests the flag on its first step
		// and would end at once if it were false.
		this.doCheckShortcut = true;
		base.StartCoroutine(this.CheckShortcut());
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.Hide(true);
		base.OnUnloadGame(game);
	}
}
