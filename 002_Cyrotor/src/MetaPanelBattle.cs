/*
 * Runs the battle screen for one Encounter: it subscribes to the encounter's events, and on each
 * refresh it shows the deployment, targeting or resolution sub-panel that matches the encounter's
 * state and phase. The event handlers only set NeedRefresh. RefreshContent then calls
 * UpdateCurrentPanelVisibility, which binds, shows, hides and unbinds the sub-panels and the
 * shared units queue. Two unit cards are built from one prefab in OnLoad, one for the player's
 * side and one for the opposing side, and are reused for whichever unit is selected. Bind is
 * deferred through a coroutine until a Game exists. When the battle ends, control passes to
 * ParentObject.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Cyrotor.Unity.Event;

public class MetaPanelBattle : MetaPanel
{
	/// <summary>
	/// Instantiated twice in OnLoad, once under each side's anchor.
	/// </summary>
	public Transform BattleUnitCardPrefab;

	/// <summary>
	/// Receives the "OnShutdownBattle" message when the encounter reaches BattleHasEnded.
	/// </summary>
	public GameObject ParentObject;

	public BattleStateMessagePanel BattleStateMessagePanel;

	public BattleDeploymentPanel BattleDeploymentPanel;

	public BattleTargetingPanel BattleTargetingPanel;

	public BattleResolutionPanel BattleResolutionPanel;

	public BattleUnitsQueuePanel BattleUnitsQueuePanel;

	/// <summary>
	/// Its Attacker comes from selections on the player's side and its Defender from the other
	/// side.
	/// </summary>
	public AttackResultPanel AttackResultPanel;

	public SpellsBannerPanel SpellsBannerPanel;

	public AgeTransform MyBattleUnitCardAnchor;

	public AgeTransform TheirBattleUnitCardAnchor;

	public AgeTransform TooltipAnchor;

	/// <summary>
	/// Both cards stay null until OnLoad instantiates them, and the selection and card methods use
	/// them without checks, so those methods must run after a successful load.
	/// </summary>
	private BattleUnitCard myBattleUnitCard;

	private BattleUnitCard theirBattleUnitCard;

	private Encounter encounter;

	/// <summary>
	/// Holds the coroutine of a deferred bind; while it is set, further deferred requests are
	/// ignored.
	/// </summary>
	private UnityCoroutine binding;

	/// <summary>
	/// Encounter waiting for the deferred bind; only the first request made while a deferral is
	/// pending is kept.
	/// </summary>
	private Encounter bindingEncounter;

	/// <summary>
	/// Set in OnLoadGame and cleared in OnUnloadGame, so Empire and the card methods depend on a
	/// loaded game.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public Encounter Encounter
	{
		get
		{
			return this.encounter;
		}
		// Removes the handlers from the previous encounter before switching, so an old encounter
		// can no longer flag refreshes; assigning null only detaches.
		private set
		{
			if (this.encounter != null)
			{
				this.encounter.ContenderStateChange -= Encounter_ContenderStateChange;
				this.encounter.ContenderCollectionChange -= Encounter_ContenderCollectionChange;
				this.encounter.EncounterStateChange -= Encounter_EncounterStateChange;
			}
			this.encounter = value;
			if (this.encounter != null)
			{
				this.encounter.EncounterStateChange += Encounter_EncounterStateChange;
				this.encounter.ContenderCollectionChange += Encounter_ContenderCollectionChange;
				this.encounter.ContenderStateChange += Encounter_ContenderStateChange;
			}
		}
	}

	/// <summary>
	/// Null while no game is loaded, and also null if the active controller's empire is not an
	/// Empire.
	/// </summary>
	public Empire Empire
	{
		get
		{
			if (this.playerControllerRepositoryService != null)
			{
				return this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			}
			return null;
		}
	}

	public List<Contender> PlayerContenders { get; private set; }

	/// <summary>
	/// Taken from the third Bind parameter and passed, together with this panel, to the units queue
	/// panel.
	/// </summary>
	private WorldEncounter WorldEncounter { get; set; }

	/// <summary>
	/// Presses the main button of the deployment and targeting panels that are enabled and visible;
	/// if both are, both buttons fire, deployment first.
	/// </summary>
	public void AcceptNotification()
	{
		if (this.BattleDeploymentPanel != null && this.BattleDeploymentPanel.AgeTransform != null && this.BattleDeploymentPanel.AgeTransform.Enable && this.BattleDeploymentPanel.AgeTransform.Visible)
		{
			AcceptNotification(this.BattleDeploymentPanel.LaunchButton);
		}
		if (this.BattleTargetingPanel != null && this.BattleTargetingPanel.AgeTransform != null && this.BattleTargetingPanel.AgeTransform.Enable && this.BattleTargetingPanel.AgeTransform.Visible)
		{
			AcceptNotification(this.BattleTargetingPanel.ReadyButton);
		}
	}

	/// <summary>
	/// Simulates a click by sending the button's configured method name, with the button's
	/// GameObject as argument, to its target; it does nothing unless all of these are set and the
	/// button is enabled and visible.
	/// </summary>
	public void AcceptNotification(AgeControlButton button)
	{
		if (button != null && button.AgeTransform != null && button.AgeTransform.Enable && button.AgeTransform.Visible && button.OnActivateObject != null && !string.IsNullOrEmpty(button.OnActivateMethod))
		{
			button.OnActivateObject.SendMessage(button.OnActivateMethod, button.gameObject);
		}
	}

	/// <summary>
	/// Index 0 carries the Encounter and index 2 an optional WorldEncounter. Binding the same
	/// encounter again returns early, and a different one first unbinds the current one. For
	/// example, Bind(e1), Bind(e1), Bind(e2) binds e1 once, then hides e1's panels instantly and
	/// binds e2.
	/// </summary>
	public override void Bind(params object[] parameters)
	{
		base.Bind(parameters);
		Encounter encounter = (parameters != null && parameters.Length > 0) ? parameters[0] as Encounter : null;
		if (this.Encounter != null)
		{
			if (encounter == this.Encounter)
			{
				return;
			}
			Unbind();
		}
		// With no parameters the method has already unbound any current encounter, so an empty
		// call acts as an unbind.
		if (parameters == null || parameters.Length == 0)
		{
			return;
		}
		if (encounter == null)
		{
			Diagnostics.LogWarning("Encounter selection is null.");
		}
		else if (base.Game == null)
		{
			// Without a Game the encounter is parked and bound later by BindAsync.
			if (this.binding == null)
			{
				this.bindingEncounter = encounter;
				this.binding = UnityCoroutine.StartCoroutine(this, BindAsync(), null);
				// If the coroutine finished during StartCoroutine, its own reset of binding ran
				// before this assignment, so the field is cleared here.
				if (this.binding.IsFinished)
				{
					this.binding = null;
				}
			}
		}
		else
		{
			this.Encounter = encounter;
			// Only the state message panel is bound now; the phase panels are bound when
			// UpdateCurrentPanelVisibility first shows them.
			this.BattleStateMessagePanel.Bind(this.Encounter);
			// Without a third parameter, WorldEncounter keeps whatever value it had before.
			if (parameters.Length > 2)
			{
				this.WorldEncounter = (parameters[2] as WorldEncounter);
			}
		}
	}

	public override AgeTransform GetTooltipAnchor()
	{
		return TooltipAnchor;
	}

	public override AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.Dynamic | AgeTooltipAnchorMode.Right | AgeTooltipAnchorMode.Left;
	}

	/// <summary>
	/// Cancel is forwarded only while deployment is visible; otherwise false reports the request as
	/// unhandled.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		if (this.BattleDeploymentPanel.IsVisible)
		{
			return this.BattleDeploymentPanel.HandleCancelRequest();
		}
		return false;
	}

	/// <summary>
	/// Sub-panels are hidden instantly and the event handlers are detached only when an encounter
	/// is bound, but base.Unbind always runs.
	/// </summary>
	public override void Unbind()
	{
		if (this.Encounter != null)
		{
			HideAllPanels(true);
			Encounter = null;
		}
		base.Unbind();
	}

	/// <summary>
	/// Visibility is settled first, then only the first visible phase panel is refreshed, in the
	/// order deployment, targeting, resolution.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		UpdateCurrentPanelVisibility();
		if (this.BattleDeploymentPanel.IsVisible)
		{
			this.BattleDeploymentPanel.RefreshContent();
		}
		else if (this.BattleTargetingPanel.IsVisible)
		{
			this.BattleTargetingPanel.RefreshContent();
		}
		else if (this.BattleResolutionPanel.IsVisible)
		{
			this.BattleResolutionPanel.RefreshContent();
		}
	}

	/// <summary>
	/// A true initiative targets the player's card and the attacker slot, and false the opposing
	/// card and the defender slot. If the unit is already on the card, only the attack panel slot
	/// is reassigned.
	/// </summary>
	public void SelectBattleUnit(WorldBattleUnit worldBattleUnit, bool initiative)
	{
		if (initiative)
		{
			if (myBattleUnitCard.WorldBattleUnit != worldBattleUnit)
			{
				InstantHideUnitCard(myBattleUnitCard);
				ShowUnitCard(myBattleUnitCard, worldBattleUnit);
				this.BattleUnitsQueuePanel.ToggleMyBattleUnit(worldBattleUnit, true);
			}
			this.AttackResultPanel.Attacker = worldBattleUnit;
		}
		else
		{
			if (theirBattleUnitCard.WorldBattleUnit != worldBattleUnit)
			{
				InstantHideUnitCard(theirBattleUnitCard);
				ShowUnitCard(theirBattleUnitCard, worldBattleUnit);
				this.BattleUnitsQueuePanel.ToggleTheirBattleUnit(worldBattleUnit, true);
			}
			this.AttackResultPanel.Defender = worldBattleUnit;
		}
	}

	/// <summary>
	/// Acts only when the given unit is the one currently on that side's card; any other unit is
	/// ignored.
	/// </summary>
	public void UnselectBattleUnit(WorldBattleUnit worldBattleUnit, bool initiative)
	{
		if (initiative)
		{
			if (myBattleUnitCard.WorldBattleUnit == worldBattleUnit)
			{
				InstantHideUnitCard(myBattleUnitCard);
				this.BattleUnitsQueuePanel.ToggleMyBattleUnit(worldBattleUnit, false);
				this.AttackResultPanel.Attacker = null;
			}
		}
		else if (theirBattleUnitCard.WorldBattleUnit == worldBattleUnit)
		{
			InstantHideUnitCard(theirBattleUnitCard);
			this.BattleUnitsQueuePanel.ToggleTheirBattleUnit(worldBattleUnit, false);
			this.AttackResultPanel.Defender = null;
		}
	}

	/// <summary>
	/// Picks the side by comparing the unit's garrison empire with the active player's empire
	/// instead of by initiative, and leaves the queue and attack panels unchanged.
	/// </summary>
	public void ShowBattleUnitCard(WorldBattleUnit worldBattleUnit)
	{
		Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (worldBattleUnit.Unit.Garrison.Empire == empire)
		{
			if (myBattleUnitCard.WorldBattleUnit != worldBattleUnit)
			{
				InstantHideUnitCard(myBattleUnitCard);
				ShowUnitCard(myBattleUnitCard, worldBattleUnit);
			}
		}
		else if (theirBattleUnitCard.WorldBattleUnit != worldBattleUnit)
		{
			InstantHideUnitCard(theirBattleUnitCard);
			ShowUnitCard(theirBattleUnitCard, worldBattleUnit);
		}
	}

	/// <summary>
	/// Hides the card only if it still shows this unit, so hover-out from a unit that was since
	/// replaced has no effect.
	/// </summary>
	public void HideBattleUnitCard(WorldBattleUnit worldBattleUnit)
	{
		Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (worldBattleUnit.Unit.Garrison.Empire == empire)
		{
			if (myBattleUnitCard.WorldBattleUnit == worldBattleUnit)
			{
				InstantHideUnitCard(myBattleUnitCard);
			}
		}
		else if (theirBattleUnitCard.WorldBattleUnit == worldBattleUnit)
		{
			InstantHideUnitCard(theirBattleUnitCard);
		}
	}

	/// <summary>
	/// The sub-panels load first, then the two cards are instantiated. If either instantiation
	/// fails, both card fields stay null.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		this.BattleStateMessagePanel.Load();
		this.BattleDeploymentPanel.Load();
		this.BattleTargetingPanel.Load();
		this.BattleUnitsQueuePanel.Load();
		this.BattleResolutionPanel.Load();
		AgeTransform myBattleUnitCardTransform = this.MyBattleUnitCardAnchor.InstanciateChild(this.BattleUnitCardPrefab, "LeftBattleUnitCard");
		AgeTransform theirBattleUnitCardTransform = this.TheirBattleUnitCardAnchor.InstanciateChild(this.BattleUnitCardPrefab, "RightBattleUnitCard");
		if (myBattleUnitCardTransform != null && theirBattleUnitCardTransform != null)
		{
			this.myBattleUnitCard = myBattleUnitCardTransform.GetComponent<BattleUnitCard>();
			this.theirBattleUnitCard = theirBattleUnitCardTransform.GetComponent<BattleUnitCard>();
			this.myBattleUnitCard.Load();
			this.theirBattleUnitCard.Load();
			this.theirBattleUnitCard.SetRightSide();
			// Both cards start hidden at once, without transition, until a unit is selected or
			// shown.
			this.myBattleUnitCard.Hide(true);
			this.theirBattleUnitCard.Hide(true);
		}
		else
		{
			Diagnostics.LogError("Could not instanciate BattleUnitCard using prefab {0}", this.BattleUnitCardPrefab.name);
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
	}

	/// <summary>
	/// Hides the map label and banner panels and locks the end-turn panel for the duration of the
	/// battle.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.GuiService.Show(typeof(CurrentQuestPanel), new object[0]);
		base.GuiService.Hide(typeof(CityLabelLayerPanel));
		base.GuiService.Hide(typeof(CampLabelLayerPanel));
		base.GuiService.Hide(typeof(DryDockLabelLayerPanel));
		base.GuiService.Hide(typeof(VillageLabelLayerPanel));
		base.GuiService.Hide(typeof(FortressLabelLayerPanel));
		base.GuiService.Hide(typeof(ArmyLabelLayerPanel));
		base.GuiService.Hide(typeof(PointOfInterestLayerPanel));
		base.GuiService.Hide(typeof(DeviceLayerPanel));
		base.GuiService.Hide(typeof(CurrentQuestPanel));
		base.GuiService.Hide(typeof(EmpireBannerPanel));
		WorldCursor.SelectedRegion = null;
		base.GuiService.GetGuiPanel<EndTurnPanel>().UserBattleLock = true;
		// The spells banner replaces the pillars banner only for empires that can invoke pillars
		// and spells.
		if (DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			base.GuiService.GetGuiPanel<PillarsBannerPanel>().Hide(false);
			this.SpellsBannerPanel.Show(this.Encounter);
		}
		// Forces the first refresh so that the correct phase panel appears right after showing.
		this.NeedRefresh = true;
	}

	/// <summary>
	/// Undoes OnShow in reverse: it stops refreshing, unlocks end turn, hides the sub-panels,
	/// restores the full empire banner and the pillars banner, and unbinds before the base hide.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.NeedRefresh = false;
		base.GuiService.GetGuiPanel<EndTurnPanel>().UserBattleLock = false;
		this.BattleStateMessagePanel.Hide(instant);
		this.BattleDeploymentPanel.Hide(instant);
		this.BattleTargetingPanel.Hide(instant);
		this.BattleUnitsQueuePanel.Hide(instant);
		this.BattleResolutionPanel.Hide(instant);
		this.myBattleUnitCard.HideWhenFinishedShowing(true);
		this.theirBattleUnitCard.HideWhenFinishedShowing(true);
		base.GuiService.Show(typeof(EmpireBannerPanel), EmpireBannerPanel.Full);
		// Empire is checked for null here because hiding can happen after the controller service
		// is gone.
		if (this.Empire != null && DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			this.SpellsBannerPanel.Hide(instant);
			base.GuiService.GetGuiPanel<PillarsBannerPanel>().Show();
		}
		Unbind();
		yield return base.OnHide(instant);
	}

	/// <summary>
	/// Unbinds first so that the sub-panels are unloaded while no longer bound or shown.
	/// </summary>
	protected override void OnUnload()
	{
		this.Unbind();
		this.BattleDeploymentPanel.Unload();
		this.BattleTargetingPanel.Unload();
		this.BattleUnitsQueuePanel.Unload();
		this.BattleResolutionPanel.Unload();
		this.BattleStateMessagePanel.Unload();
		this.myBattleUnitCard.Unload();
		this.theirBattleUnitCard.Unload();
		base.OnUnload();
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Hides the panel while the controller service is still set, because OnHide reads Empire.
		if (base.IsVisible)
		{
			this.Hide(true);
		}
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Polls once per frame until a Game exists. It clears binding before calling Bind, so Bind
	/// takes its direct path instead of deferring again.
	/// </summary>
	private IEnumerator BindAsync()
	{
		while (base.Game == null)
		{
			yield return null;
		}
		this.binding = null;
		if (this.bindingEncounter != null)
		{
			this.Bind(this.bindingEncounter);
			this.bindingEncounter = null;
		}
	}

	/// <summary>
	/// Dereferences Encounter, so callers must check it first, as UpdateCurrentPanelVisibility
	/// does.
	/// </summary>
	private bool IsInSpectatorMode()
	{
		return this.Encounter.OrderBeginEncounter.Spectator;
	}

	private void Encounter_ContenderCollectionChange(object sender, ContenderCollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void Encounter_ContenderStateChange(object sender, ContenderStateChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Any state other than the end only requests a refresh. The end is forwarded to ParentObject
	/// instead of refreshing.
	/// </summary>
	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		if (e.EncounterState != EncounterState.BattleHasEnded)
		{
			base.NeedRefresh = true;
		}
		else
		{
			this.ParentObject.SendMessage("OnShutdownBattle");
		}
	}

	/// <summary>
	/// Deployment shows the deployment view only to non-spectators during the deployment phase. In
	/// progress, it shows targeting to non-spectators and resolution to everyone. Any other state
	/// hides all panels. For example, a spectator in the targeting phase leaves the current panels
	/// as they are.
	/// </summary>
	private void UpdateCurrentPanelVisibility()
	{
		if (this.Encounter != null)
		{
			switch (this.Encounter.EncounterState)
			{
			case EncounterState.Deployment:
				if (!IsInSpectatorMode() && this.Encounter.IsInDeploymentPhase())
				{
					ShowDeploymentView();
				}
				break;
			case EncounterState.BattleIsInProgress:
				if (this.Encounter.IsInTargetingPhase())
				{
					if (!IsInSpectatorMode())
					{
						ShowTargetingView();
					}
				}
				else if (this.Encounter.IsInResolutionPhase())
				{
					ShowResolutionView();
				}
				break;
			default:
				HideAllPanels();
				break;
			}
		}
	}

	/// <summary>
	/// Hides without transition and unbinds, but only when the card is visible.
	/// </summary>
	private void InstantHideUnitCard(BattleUnitCard battleUnitCard)
	{
		if (battleUnitCard.IsVisible)
		{
			battleUnitCard.Hide(true);
			battleUnitCard.Unbind();
		}
	}

	/// <summary>
	/// Each visible panel and card is unbound before it is hidden. The spells banner is not touched
	/// here.
	/// </summary>
	private void HideAllPanels(bool instant = false)
	{
		if (this.BattleDeploymentPanel.IsVisible)
		{
			this.BattleDeploymentPanel.Unbind();
			this.BattleDeploymentPanel.Hide(instant);
		}
		if (this.BattleTargetingPanel.IsVisible)
		{
			this.BattleTargetingPanel.Unbind();
			this.BattleTargetingPanel.Hide(instant);
		}
		if (this.BattleResolutionPanel.IsVisible)
		{
			this.BattleResolutionPanel.Unbind();
			this.BattleResolutionPanel.Hide(instant);
		}
		if (this.BattleUnitsQueuePanel.IsVisible)
		{
			this.BattleUnitsQueuePanel.Unbind();
			this.BattleUnitsQueuePanel.Hide(instant);
		}
		if (myBattleUnitCard.IsVisible)
		{
			myBattleUnitCard.Unbind();
			myBattleUnitCard.Hide(instant);
		}
		if (theirBattleUnitCard.IsVisible)
		{
			theirBattleUnitCard.Unbind();
			theirBattleUnitCard.Hide(instant);
		}
	}

	/// <summary>
	/// Binds and shows each panel only on its first appearance but refreshes it on every call. Of
	/// the three views, only this one also clears both unit cards, and the queue stays editable.
	/// </summary>
	private void ShowDeploymentView()
	{
		if (!this.BattleDeploymentPanel.IsVisible)
		{
			this.BattleDeploymentPanel.Bind(this.Encounter);
			this.BattleDeploymentPanel.Show();
		}
		this.BattleDeploymentPanel.RefreshContent();
		if (this.BattleTargetingPanel.IsVisible)
		{
			this.BattleTargetingPanel.Unbind();
			this.BattleTargetingPanel.Hide(false);
		}
		if (this.BattleResolutionPanel.IsVisible)
		{
			this.BattleResolutionPanel.Unbind();
			this.BattleResolutionPanel.Hide(false);
		}
		if (!this.BattleUnitsQueuePanel.IsVisible)
		{
			this.BattleUnitsQueuePanel.Bind(this.WorldEncounter, this);
			this.BattleUnitsQueuePanel.Show();
		}
		this.BattleUnitsQueuePanel.RefreshContent();
		this.BattleUnitsQueuePanel.SetReadOnly(false);
		if (myBattleUnitCard.IsVisible)
		{
			myBattleUnitCard.Unbind();
			myBattleUnitCard.Hide(false);
		}
		if (theirBattleUnitCard.IsVisible)
		{
			theirBattleUnitCard.Unbind();
			theirBattleUnitCard.Hide(false);
		}
		if (DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			this.SpellsBannerPanel.RefreshContent();
		}
	}

	/// <summary>
	/// Unit cards are left as they are so selections made during targeting remain on screen, and
	/// the queue stays editable.
	/// </summary>
	private void ShowTargetingView()
	{
		if (this.BattleDeploymentPanel.IsVisible)
		{
			this.BattleDeploymentPanel.Unbind();
			this.BattleDeploymentPanel.Hide(false);
		}
		if (!this.BattleTargetingPanel.IsVisible)
		{
			this.BattleTargetingPanel.Bind(this.Encounter);
			this.BattleTargetingPanel.Show();
		}
		this.BattleTargetingPanel.RefreshContent();
		if (this.BattleResolutionPanel.IsVisible)
		{
			this.BattleResolutionPanel.Unbind();
			this.BattleResolutionPanel.Hide(false);
		}
		if (!this.BattleUnitsQueuePanel.IsVisible)
		{
			this.BattleUnitsQueuePanel.Bind(this.WorldEncounter, this);
			this.BattleUnitsQueuePanel.Show();
		}
		this.BattleUnitsQueuePanel.RefreshContent();
		this.BattleUnitsQueuePanel.SetReadOnly(false);
		if (DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			this.SpellsBannerPanel.RefreshContent();
		}
	}

	/// <summary>
	/// Same panel switching as the other views, but the queue becomes read-only while the results
	/// play out.
	/// </summary>
	private void ShowResolutionView()
	{
		if (this.BattleDeploymentPanel.IsVisible)
		{
			this.BattleDeploymentPanel.Unbind();
			this.BattleDeploymentPanel.Hide(false);
		}
		if (this.BattleTargetingPanel.IsVisible)
		{
			this.BattleTargetingPanel.Unbind();
			this.BattleTargetingPanel.Hide(false);
		}
		if (!this.BattleResolutionPanel.IsVisible)
		{
			this.BattleResolutionPanel.Bind(this.Encounter);
			this.BattleResolutionPanel.Show();
		}
		this.BattleResolutionPanel.RefreshContent();
		if (!this.BattleUnitsQueuePanel.IsVisible)
		{
			this.BattleUnitsQueuePanel.Bind(this.WorldEncounter, this);
			this.BattleUnitsQueuePanel.Show();
		}
		this.BattleUnitsQueuePanel.RefreshContent();
		this.BattleUnitsQueuePanel.SetReadOnly(true);
		if (DepartmentOfTheInterior.CanInvokePillarsAndSpells(this.Empire))
		{
			this.SpellsBannerPanel.RefreshContent();
		}
	}

	/// <summary>
	/// Binds before showing so the card shows the new unit's data when it appears.
	/// </summary>
	private void ShowUnitCard(BattleUnitCard battleUnitCard, WorldBattleUnit worldBattleUnit)
	{
		battleUnitCard.Bind(worldBattleUnit);
		battleUnitCard.Show();
	}

	/// <summary>
	/// Refreshes only the units queue so that the queue reflects the dying unit.
	/// </summary>
	private void OnDyingWorldBattleUnit(WorldBattleUnit worldBattleUnit)
	{
		this.BattleUnitsQueuePanel.RefreshContent();
	}
}
