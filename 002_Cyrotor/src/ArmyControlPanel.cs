/*
 * Lists the actions a bound army can take, with its remaining action points. OnLoadGame snapshots
 * every ArmyAction from the database and caches services, so it must run before RefreshContent.
 * Bind attaches handlers to the army, its empire's defense, intelligence and treasury agencies,
 * and the event service, and most of those handlers only flag the panel for refresh.
 * RefreshContent checks each action against the army, fills ActionsTable with one button per
 * listed action through RegisterArmyAction, and enables the table according to whether the active
 * player may send orders. OnHide and OnUnloadGame undo the subscriptions and button bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class ArmyControlPanel : GuiPanel
{
	public UnitListPanel UnitListPanel { get; set; }

	/// <summary>
	/// The setter detaches every handler from the previous army and its empire's defense and
	/// intelligence agencies before attaching to the new one, so assigning null clears all of them.
	/// Detaching looks the agencies up through the old army's Empire, so that empire must still be
	/// reachable at that point.
	/// </summary>
	public Army Army
	{
		get
		{
			return this.army;
		}
		private set
		{
			if (this.army != null)
			{
				this.army.Refreshed -= this.Army_Refreshed;
				this.army.EncounterChange -= this.Army_EncounterChange;
				this.army.StandardUnitCollectionChange -= this.Army_StandardUnitCollectionChange;
				this.army.WorldPositionChange -= this.Army_WorldPositionChange;
				this.army.Army_OnMoveStop -= this.Army_OnMoveStop;
				this.army.SailsChange -= this.Army_SailsChange;
				DepartmentOfDefense departmentOfDefense = this.army.Empire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.ArmyActionStateChange -= this.DepartmentOfDefense_ArmyActionStateChange;
				}
				DepartmentOfIntelligence departmentOfIntelligence = this.army.Empire.GetAgency<DepartmentOfIntelligence>();
				if (departmentOfIntelligence != null)
				{
					departmentOfIntelligence.InfiltrationStateChange -= this.DepartmentOfIntelligence_InfiltrationStateChange;
					departmentOfIntelligence.InfiltrationProcessCollectionChange -= this.DepartmentOfIntelligence_InfiltrationProcessCollectionChange;
				}
			}
			this.army = value;
			if (this.army != null)
			{
				this.army.Refreshed += this.Army_Refreshed;
				this.army.EncounterChange += this.Army_EncounterChange;
				this.army.StandardUnitCollectionChange += this.Army_StandardUnitCollectionChange;
				this.army.WorldPositionChange += this.Army_WorldPositionChange;
				this.army.Army_OnMoveStop += this.Army_OnMoveStop;
				this.army.SailsChange += this.Army_SailsChange;
				DepartmentOfDefense departmentOfDefense = this.army.Empire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.ArmyActionStateChange += this.DepartmentOfDefense_ArmyActionStateChange;
				}
				DepartmentOfIntelligence departmentOfIntelligence = this.army.Empire.GetAgency<DepartmentOfIntelligence>();
				if (departmentOfIntelligence != null)
				{
					departmentOfIntelligence.InfiltrationStateChange += this.DepartmentOfIntelligence_InfiltrationStateChange;
					departmentOfIntelligence.InfiltrationProcessCollectionChange += this.DepartmentOfIntelligence_InfiltrationProcessCollectionChange;
				}
			}
		}
	}

	/// <summary>
	/// Same swap pattern as Army: the old treasury loses the handler before the new one gets it, so
	/// null detaches cleanly.
	/// </summary>
	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		set
		{
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
			this.departmentOfTheTreasury = value;
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
		}
	}

	[Service]
	private ISeasonService SeasonService
	{
		get
		{
			return this.seasonService;
		}
		// Assigned in OnLoadGame and cleared in OnUnloadGame, so the season handler lives exactly
		// as long as the loaded game.
		set
		{
			if (this.seasonService != null)
			{
				this.seasonService.SeasonChange -= this.SeasonService_SeasonChange;
			}
			this.seasonService = value;
			if (this.seasonService != null)
			{
				this.seasonService.SeasonChange += this.SeasonService_SeasonChange;
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// The army must be non-null. An army without an empire is ignored, and the panel keeps
	/// whatever it was bound to before. Unbind removes the event service handler added here.
	/// </summary>
	public void Bind(Army army)
	{
		if (army.Empire == null)
		{
			return;
		}
		this.Army = army;
		this.DepartmentOfTheTreasury = this.Army.Empire.GetAgency<DepartmentOfTheTreasury>();
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			service.EventRaise += this.EventService_EventRaise;
		}
	}

	/// <summary>
	/// Unbinds every button in the table, not only the ones currently used, then clears the
	/// treasury and army through their setters so their handlers are detached.
	/// </summary>
	public void Unbind()
	{
		this.failures.Clear();
		this.availableActions.Clear();
		for (int i = 0; i < this.ActionsTable.GetChildren().Count; i++)
		{
			this.ActionsTable.GetChildren()[i].GetComponent<ArmyActionButton>().Unbind();
		}
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			service.EventRaise -= this.EventService_EventRaise;
		}
		this.DepartmentOfTheTreasury = null;
		this.Army = null;
	}

	/// <summary>
	/// Rebuilds availableActions from scratch. A null or empty army leaves the list cleared but the
	/// table untouched.
	/// </summary>
	public override void RefreshContent()
	{
		this.availableActions.Clear();
		if (this.Army == null || this.Army.IsEmpty)
		{
			return;
		}
		for (int i = 0; i < this.allArmyActions.Count; i++)
		{
			bool canExecute = false;
			// failures is shared by all actions and passed by ref, so it must be reset before each
			// action's checks.
			this.failures.Clear();
			// The combined case has to be tested first, because an action implementing both
			// interfaces would also match each single-interface branch. The arguments are passed
			// in this order: selected units, then targets.
			if (this.allArmyActions[i] is IArmyActionWithTargetSelection && this.allArmyActions[i] is IArmyActionWithUnitSelection)
			{
				// armyActionTargets is a reused buffer, so it must be cleared before FillTargets
				// adds the targets for this action.
				this.armyActionTargets.Clear();
				(this.allArmyActions[i] as IArmyActionWithTargetSelection).FillTargets(this.Army, this.armyActionTargets, ref this.failures);
				canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[]
				{
					this.UnitListPanel.SelectUnits,
					this.armyActionTargets
				});
			}
			else if (this.allArmyActions[i] is IArmyActionWithTargetSelection)
			{
				this.armyActionTargets.Clear();
				(this.allArmyActions[i] as IArmyActionWithTargetSelection).FillTargets(this.Army, this.armyActionTargets, ref this.failures);
				canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[]
				{
					this.armyActionTargets
				});
			}
			else if (this.allArmyActions[i] is IArmyActionWithUnitSelection)
			{
				canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[]
				{
					this.UnitListPanel.SelectUnits
				});
			}
			else
			{
				canExecute = this.allArmyActions[i].CanExecute(this.Army, ref this.failures, new object[0]);
			}
			// Moving or tutorial failures force the action to count as not executable, even if
			// CanExecute returned true.
			canExecute &= (!this.failures.Contains(ArmyAction.NoCanDoWhileMoving) && !this.failures.Contains(ArmyAction.NoCanDoWhileTutorial));
			// A failed action stays in the list unless one of its failures is NoCanDoWhileHidden.
			// For example, an action failing only with NoCanDoWhileMoving is still listed, while
			// one also failing with NoCanDoWhileHidden is dropped.
			if (!canExecute)
			{
				if (!this.failures.Contains(ArmyAction.NoCanDoWhileHidden))
				{
					this.availableActions.Add(this.allArmyActions[i]);
				}
			}
			else
			{
				this.availableActions.Add(this.allArmyActions[i]);
			}
		}
		// ReserveChildren makes sure there is one prefab instance per listed action.
		// RefreshChildrenIList then calls registerArmyActionDelegate for each action, which binds
		// each button through RegisterArmyAction.
		this.ActionsTable.ReserveChildren(this.availableActions.Count, this.ArmyActionPrefab, "Action");
		this.ActionsTable.RefreshChildrenIList(this.availableActions, this.registerArmyActionDelegate, true, true);
		this.ActionsTable.Enable = this.interactionsAllowed;
		float maximumActionPoints = this.Army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
		// Remaining points are maximum minus spent: a maximum of 3 with 1 spent gives 2, and both
		// numbers are fed into the localized format string.
		float remainingActionPoints = maximumActionPoints - this.Army.GetPropertyValue(SimulationProperties.ActionPointsSpent);
		this.ActionPointsLabel.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%ArmyActionPointFormat"), GuiFormater.FormatGui(remainingActionPoints, false, false, false, 1), GuiFormater.FormatGui(maximumActionPoints, false, false, false, 0));
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// interactionsAllowed is read after the base show, and from then on it changes only
		// through EndTurnService_GameClientStateChange.
		this.interactionsAllowed = this.playerControllerRepositoryService.ActivePlayerController.CanSendOrders();
		base.NeedRefresh = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Refresh is switched off before Unbind so a pending refresh does not run against the
		// cleared army.
		base.NeedRefresh = false;
		this.Unbind();
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		global::Cyrotor.Diagnostics.Assert(this.playerControllerRepositoryService != null);
		this.armyActionDatabase = global::Cyrotor.Unity.Framework.Databases.GetDatabase<ArmyAction>(false);
		global::Cyrotor.Diagnostics.Assert(this.armyActionDatabase != null);
		// The list is a copy of the database values and is the source every refresh and every
		// concern check iterates over.
		this.allArmyActions = new List<ArmyAction>(this.armyActionDatabase.GetValues());
		this.SeasonService = base.Game.Services.GetService<ISeasonService>();
		this.EndTurnService = global::Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		// The delegate is created once and reused by every RefreshContent call.
		this.registerArmyActionDelegate = new AgeTransform.RefreshTableItem<ArmyAction>(this.RegisterArmyAction);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// The panel is hidden first, and only then are the services nulled and the buttons
		// unbound.
		this.Hide(true);
		this.registerArmyActionDelegate = null;
		this.SeasonService = null;
		this.EndTurnService = null;
		for (int i = 0; i < this.ActionsTable.GetChildren().Count; i++)
		{
			this.ActionsTable.GetChildren()[i].GetComponent<ArmyActionButton>().Unbind();
		}
		// allArmyActions is null after this, so RefreshContent and the concern handlers depend on
		// OnLoadGame having run again.
		this.allArmyActions.Clear();
		this.allArmyActions = null;
		this.armyActionDatabase = null;
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Lets NeedRefresh, set by the handlers below, lead to a later refresh rather than an
		// immediate one.
		base.UseRefreshLoop = true;
		yield break;
	}

	protected override void OnUnload()
	{
		this.ActionsTable.DestroyAllChildren();
		base.OnUnload();
	}

	/// <summary>
	/// Each army and agency handler only sets NeedRefresh, whether the panel is visible or not, so
	/// bursts of changes can be collapsed into one refresh.
	/// </summary>
	private void Army_Refreshed(object sender)
	{
		base.NeedRefresh = true;
	}

	private void Army_EncounterChange(object sender, EventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void Army_StandardUnitCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void Army_WorldPositionChange(object sender, ArmyWorldPositionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void Army_OnMoveStop(object sender, EventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void Army_SailsChange(object sender, EventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void DepartmentOfDefense_ArmyActionStateChange(object sender, EventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void DepartmentOfIntelligence_InfiltrationProcessCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		base.NeedRefresh = true;
	}

	private void DepartmentOfIntelligence_InfiltrationStateChange(object sender, InfiltrationEventArgs e)
	{
		base.NeedRefresh = true;
	}

	/// <summary>
	/// Only refreshes while visible, and only if at least one action reports an interest in the
	/// changed resource. The loop stops at the first match.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			for (int i = 0; i < this.allArmyActions.Count; i++)
			{
				if (this.allArmyActions[i].IsConcernedByResource(this.Army, e.ResourcePropertyName))
				{
					base.NeedRefresh = true;
					return;
				}
			}
		}
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		if (!base.IsVisible)
		{
			return;
		}
		if (this.Army == null || this.Army.Empire == null)
		{
			return;
		}
		// These three event types force a refresh no matter what any action reports, while other
		// events depend on IsConcernedByEvent.
		if (e.RaisedEvent is EventDismantleDeviceSuffered || e.RaisedEvent is EventDismantleDeviceSucceed || e.RaisedEvent is EventEmpireWorldTerraformed)
		{
			base.NeedRefresh = true;
		}
		for (int i = 0; i < this.allArmyActions.Count; i++)
		{
			if (this.allArmyActions[i].IsConcernedByEvent(e.RaisedEvent, this.Army))
			{
				base.NeedRefresh = true;
				return;
			}
		}
	}

	/// <summary>
	/// Acts only when the permission actually flips. When orders can no longer be sent, the table
	/// is disabled and a visible MessagePanel is hidden.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (base.IsVisible && this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.ActivePlayerController != null)
		{
			bool canSendOrders = this.playerControllerRepositoryService.ActivePlayerController.CanSendOrders();
			if (this.interactionsAllowed != canSendOrders)
			{
				this.interactionsAllowed = canSendOrders;
				this.ActionsTable.Enable = this.interactionsAllowed;
				if (!this.interactionsAllowed && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide(false);
				}
			}
		}
	}

	/// <summary>
	/// Called once per listed action by RefreshChildrenIList. It hands the button the army, the
	/// panel and UnitListPanel so the button can read the current unit selection.
	/// </summary>
	private void RegisterArmyAction(AgeTransform actionTransform, ArmyAction armyAction, int index)
	{
		actionTransform.GetComponent<ArmyActionButton>().Bind(this.playerControllerRepositoryService, this.Army, armyAction, base.AgeTransform, base.gameObject, index, this.UnitListPanel);
	}

	/// <summary>
	/// Unlike the army handlers, season changes are ignored while the panel is hidden.
	/// </summary>
	private void SeasonService_SeasonChange(object sender, SeasonChangeEventArgs e)
	{
		if (!base.IsVisible)
		{
			return;
		}
		base.NeedRefresh = true;
	}

	public AgePrimitiveLabel ActionPointsLabel;

	public AgeTransform ActionsTable;

	public Transform ArmyActionPrefab;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private global::Cyrotor.Unity.Framework.IDatabase<ArmyAction> armyActionDatabase;

	private List<ArmyAction> allArmyActions;

	private AgeTransform.RefreshTableItem<ArmyAction> registerArmyActionDelegate;

	private Army army;

	/// <summary>
	/// Holds what the table currently shows, and RefreshContent rebuilds it each time.
	/// </summary>
	private List<ArmyAction> availableActions = new List<ArmyAction>();

	private List<StaticString> failures = new List<StaticString>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private ISeasonService seasonService;

	private List<IGameEntity> armyActionTargets = new List<IGameEntity>();

	private IEndTurnService endTurnService;

	/// <summary>
	/// Stays true until OnShow reads the active player's permission.
	/// </summary>
	private bool interactionsAllowed = true;
}
