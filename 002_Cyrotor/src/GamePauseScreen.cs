using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using UnityEngine;

/// <summary>
/// The in-game menu, opened by a cancel on the world screen: back to the game, the options, the
/// session's settings, back to the main menu or out of the program. It shows the turn being
/// played and the kind of session.
/// </summary>
public class GamePauseScreen : GuiScreen
{
	public AgePrimitiveLabel TurnLabel;

	public AgePrimitiveLabel SessionModeLabel;

	public AgeControlButton ResumeButton;

	public AgeControlButton OptionsButton;

	public AgeControlButton SessionDetailsButton;

	public AgeControlButton MainMenuButton;

	public AgeControlButton QuitButton;

	public GamePauseScreen()
	{
		base.EnableCaptureBackgroundOnShow = true;
	}

	/// <summary>
	/// The turn shown: the game's turn counted from 1 (turn 0 is the first); 0 with no game.
	/// </summary>
	public int DisplayedTurn { get; private set; }

	public override bool HandleCancelRequest()
	{
		this.OnResumeCB(null);
		return true;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		Game game = base.Game as Game;
		this.DisplayedTurn = (game != null) ? (game.Turn + 1) : 0;
		if (this.TurnLabel != null)
		{
			this.TurnLabel.Text = (game != null) ? this.DisplayedTurn.ToString() : string.Empty;
		}
		ISessionService sessionService = Services.GetService<ISessionService>();
		Cyrotor.Unity.Session.Session session = (sessionService != null) ? sessionService.Session : null;
		if (this.SessionModeLabel != null)
		{
			this.SessionModeLabel.Text = (session != null) ? AgeLocalizer.Instance.LocalizeString("%SessionMode" + session.SessionMode) : string.Empty;
		}
		if (this.SessionDetailsButton != null)
		{
			this.SessionDetailsButton.AgeTransform.Enable = (session != null);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	private void OnResumeCB(GameObject obj)
	{
		this.Hide(false);
	}

	private void OnOptionsCB(GameObject obj)
	{
		base.GuiService.GetGuiPanel<OptionsModalPanel>().Show(new object[0]);
	}

	private void OnSessionDetailsCB(GameObject obj)
	{
		this.Hide(false);
		base.GuiService.GetGuiPanel<GameSessionDetailsScreen>().ShowWhenFinishedHiding(new object[0]);
	}

	/// <summary>
	/// Leaves the game: the main menu's state releases the session.
	/// </summary>
	private void OnMainMenuCB(GameObject obj)
	{
		this.Hide(true);
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		if (runtimeService != null && runtimeService.Runtime != null)
		{
			runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
		}
	}

	private void OnQuitCB(GameObject obj)
	{
		UnityEngine.Application.Quit();
	}
}
