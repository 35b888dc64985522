using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// The end-turn corner of the world screen: the end-turn button (enabled when the end-turn
/// service lets the turn end and no battle holds it), the toggle that shows the map's FIDS on every
/// tile, and the buttons that select the empire's next or previous army, or its next or previous
/// idle one (an army that can still move and is given nothing to do). Hidden while the altar of
/// Auriga's screen is shown.
/// </summary>
public class EndTurnPanel : GuiPlayerControllerPanel
{
	public AgeControlButton EndTurnButton;

	public AgeControlToggle FidsToggle;

	public AgePrimitiveLabel TurnLabel;

	private IEndTurnService endTurnService;

	private IKeyMappingService keyMappingService;

	private bool userBattleLock;

	private bool altarOfAurigaScreenShown;

	/// <summary>
	/// Set while a battle of the player is shown: the turn can't be ended meanwhile.
	/// </summary>
	public bool UserBattleLock
	{
		get
		{
			return this.userBattleLock;
		}
		set
		{
			this.userBattleLock = value;
			base.NeedRefresh = true;
			this.RefreshEndTurnButton();
		}
	}

	/// <summary>
	/// Whether the player can end the turn now.
	/// </summary>
	public bool CanEndTurn
	{
		get
		{
			return !this.userBattleLock && this.endTurnService != null && this.endTurnService.CanEndTurn();
		}
	}

	/// <summary>
	/// Ends the turn on the end-turn shortcut while the panel is shown.
	/// </summary>
	public void CheckShortcut()
	{
		if (!base.IsVisible || this.altarOfAurigaScreenShown || this.keyMappingService == null)
		{
			return;
		}
		if (this.keyMappingService.GetKeyDown(KeyAction.ControlBindingsEndOfTurn))
		{
			this.OnEndTurnCB(null);
		}
	}

	/// <summary>
	/// Shows (or hides) the FIDS of every tile of the map.
	/// </summary>
	public void ShowFids(bool show)
	{
		if (this.FidsToggle != null)
		{
			this.FidsToggle.State = show;
		}
		GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere = show;
	}

	public void OnShowAltarOfAurigaScreen()
	{
		this.altarOfAurigaScreenShown = true;
		base.AgeTransform.Visible = false;
	}

	public void OnHideAltarOfAurigaScreen()
	{
		this.altarOfAurigaScreenShown = false;
		base.AgeTransform.Visible = true;
		base.NeedRefresh = true;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.RefreshEndTurnButton();
		if (this.TurnLabel != null && this.endTurnService != null)
		{
			// Turn 0 is shown as turn 1.
			this.TurnLabel.Text = (this.endTurnService.Turn + 1).ToString();
		}
		if (this.FidsToggle != null)
		{
			this.FidsToggle.State = GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere;
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
		}
		this.keyMappingService = Services.GetService<IKeyMappingService>();
	}

	protected override void OnUnloadGame(IGame game)
	{
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService = null;
		}
		this.keyMappingService = null;
		this.userBattleLock = false;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	/// <summary>
	/// The army after (direction 1) or before (-1) the one selected, among the empire's armies
	/// (only the idle ones if onlyIdle), going round; the first (or last) with none selected.
	/// </summary>
	public Army FindArmy(int direction, bool onlyIdle)
	{
		if (base.Empire == null)
		{
			return null;
		}
		ReadOnlyCollection<Army> armies = base.Empire.GetAgency<DepartmentOfDefense>().Armies;
		List<Army> candidates = new List<Army>();
		for (int index = 0; index < armies.Count; index++)
		{
			if (!onlyIdle || EndTurnPanel.IsIdle(armies[index]))
			{
				candidates.Add(armies[index]);
			}
		}
		if (candidates.Count == 0)
		{
			return null;
		}
		ICursorService cursorService = Services.GetService<ICursorService>();
		ArmyWorldCursor armyWorldCursor = (cursorService != null) ? (cursorService.CurrentCursor as ArmyWorldCursor) : null;
		int current = (armyWorldCursor != null) ? candidates.IndexOf(armyWorldCursor.Army) : -1;
		if (current < 0)
		{
			return (direction >= 0) ? candidates[0] : candidates[candidates.Count - 1];
		}
		return candidates[(current + candidates.Count + direction) % candidates.Count];
	}

	/// <summary>
	/// An army left to itself: it can still move, and is neither moving, nor on a path, nor
	/// guarding, exploring or fighting.
	/// </summary>
	public static bool IsIdle(Army army)
	{
		return army != null && !army.IsLocked && !army.IsInEncounter && !army.IsMoving && !army.IsGuarding && !army.IsAutoExploring && army.WorldPath == null && army.GetPropertyValue(SimulationProperties.Movement) > 0f;
	}

	private void RefreshEndTurnButton()
	{
		if (this.EndTurnButton != null)
		{
			this.EndTurnButton.AgeTransform.Enable = this.CanEndTurn;
		}
	}

	private void SelectArmy(Army army)
	{
		if (army == null)
		{
			return;
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			viewService.SelectAndCenter(army, true);
		}
	}

	private void OnEndTurnCB(GameObject obj)
	{
		if (this.CanEndTurn)
		{
			this.endTurnService.TryToEndTurn();
		}
	}

	private void OnToggleFidsCB(GameObject obj)
	{
		this.ShowFids(this.FidsToggle != null && this.FidsToggle.State);
	}

	private void OnNextIdleArmyCB(GameObject obj)
	{
		this.SelectArmy(this.FindArmy(1, true));
	}

	private void OnPreviousIdleArmyCB(GameObject obj)
	{
		this.SelectArmy(this.FindArmy(-1, true));
	}

	private void OnNextArmy()
	{
		this.SelectArmy(this.FindArmy(1, false));
	}

	private void OnPreviousArmy()
	{
		this.SelectArmy(this.FindArmy(-1, false));
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}
}
