/// <summary>
/// Base world cursor while an encounter is shown. On activation it finds the WorldEncounter from
/// the parameters or the cursor target, subscribes to the encounter's state changes, and keeps the
/// active player's contenders. It then lets ChangeCursorFromEncounterState swap in the cursor type
/// that matches the encounter state. Selections are accepted only for units the active empire owns,
/// and deactivation unsubscribes and deselects. Subclasses customise behaviour through the virtual
/// activate, deactivate, Selection and state hooks.
/// </summary>
public class EncounterWorldCursor : global::WorldCursor
{
	/// <summary>
	/// Name of the Unity layer holding encounter cursor targets; the constructor turns it into a
	/// one-bit LayerMask.
	/// </summary>
	public static global::Cyrotor.StaticString LayerName = new global::Cyrotor.StaticString("WorldEncounterCursorTarget");

	/// <summary>
	/// Mouse cursor key that HandleEncounterMouseCursor toggles while the cursor is inside the
	/// battle zone.
	/// </summary>
	private static readonly global::Cyrotor.StaticString InCurrentEncounterMouseCursorKey = new global::Cyrotor.StaticString("InCurrentEncounter");

	private global::WorldBattleUnitCursorTarget selectedworldBattleUnitCursorTarget;

	public global::Contender[] Contenders { get; private set; }

	public global::Encounter Encounter { get; private set; }

	public global::WorldEncounter WorldEncounter { get; private set; }

	[global::Cyrotor.Unity.Framework.Ancillary]
	protected global::IPlayerControllerRepositoryService PlayerControllerRepositoryService { get; set; }

	/// <summary>
	/// Plain backing store here; EncounterTargetingPhaseWorldCursor overrides it to add path and
	/// contender handling.
	/// </summary>
	protected virtual global::WorldBattleUnitCursorTarget Selection
	{
		get
		{
			return this.selectedworldBattleUnitCursorTarget;
		}
		set
		{
			if (this.selectedworldBattleUnitCursorTarget == value)
			{
				return;
			}
			this.selectedworldBattleUnitCursorTarget = value;
		}
	}

	public EncounterWorldCursor()
	{
		this.IsAbleToBackOnLeftClick = true;
		this.IsAbleToBackOnRightClick = false;
		base.IsStatic = false;
		base.AllowSelection = false;
		// The mask holds the single bit for that layer, for example layer index 9 gives 1 << 9 =
		// 512.
		base.LayerMask = 1 << global::UnityEngine.LayerMask.NameToLayer(global::EncounterWorldCursor.LayerName);
		base.TooltipFilters = new global::Cyrotor.StaticString[1]
		{
			new global::Cyrotor.StaticString("nothing")
		};
	}

	public override string ToString()
	{
		// Uses GameEntityGUID.Zero when no encounter is attached.
		return string.Format("{0}:{1}", base.ToString(), (this.Encounter == null) ? global::GameEntityGUID.Zero : this.Encounter.GUID);
	}

	protected override void ChangeCursor(global::System.Type cursorType, global::Cyrotor.Unity.View.CursorTarget cursorTarget, global::IGameEntity gameEntity)
	{
		if (gameEntity is global::Encounter && this.Encounter == gameEntity)
		{
			return;
		}
		base.ChangeCursor(cursorType, cursorTarget, gameEntity);
	}

	protected override void GameChange(global::Cyrotor.Unity.Game.IGame game)
	{
		base.GameChange(game);
		if (game != null)
		{
			this.PlayerControllerRepositoryService = GameService.Game.Services.GetService<global::IPlayerControllerRepositoryService>();
		}
		else
		{
			this.PlayerControllerRepositoryService = null;
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		// The base receives an empty argument list; the caller's parameters go only to the virtual
		// activate hook.
		base.OnCursorActivate(activate, new object[0]);
		if (activate)
		{
			this.OnCursorActivate(parameters);
		}
		else
		{
			this.OnCursorDeactivate();
		}
	}

	/// <summary>
	/// Finds the encounter, first from parameters whose runtime type is exactly WorldEncounter or
	/// EncounterWorldCursorTarget (subclasses do not match), then by looking for a WorldEncounter
	/// component on CursorTarget.
	/// </summary>
	protected virtual void OnCursorActivate(params object[] parameters)
	{
		global::Cyrotor.Diagnostics.Assert(this.PlayerControllerRepositoryService != null);
		if (this.WorldEncounter != null)
		{
			// The previous encounter is deselected before the new one is resolved, so at most one
			// stays marked Selected.
			this.WorldEncounter.Selected = false;
		}
		this.WorldEncounter = null;
		this.Encounter = null;
		if (parameters != null)
		{
			this.WorldEncounter = (global::System.Linq.Enumerable.FirstOrDefault<object>(parameters, delegate(object iterator)
			{
				return iterator != null && iterator.GetType() == typeof(global::WorldEncounter);
			}) as global::WorldEncounter);
			this.CursorTarget = (global::System.Linq.Enumerable.FirstOrDefault<object>(parameters, delegate(object iterator)
			{
				return iterator != null && iterator.GetType() == typeof(EncounterWorldCursorTarget);
			}) as global::CursorTarget);
		}
		if (this.WorldEncounter == null)
		{
			if (this.CursorTarget == null)
			{
				// Both error exits return before subscribing, leaving Encounter and Contenders
				// unset for this activation.
				global::Cyrotor.Diagnostics.LogError("Cursor target is null.");
				return;
			}
			this.WorldEncounter = this.CursorTarget.GetComponent<global::WorldEncounter>();
			if (this.WorldEncounter == null)
			{
				global::Cyrotor.Diagnostics.LogError("Invalid cursor target (cant find component of type: 'WorldEncounter').");
				return;
			}
		}
		if (this.WorldEncounter != null)
		{
			this.Encounter = this.WorldEncounter.Encounter;
			this.WorldEncounter.Selected = true;
		}
		global::Cyrotor.Diagnostics.Assert(this.Encounter != null);
		global::Cyrotor.Diagnostics.Assert(this.PlayerControllerRepositoryService.ActivePlayerController != null);
		global::Cyrotor.Diagnostics.Assert(this.PlayerControllerRepositoryService.ActivePlayerController.Empire != null);
		// OnCursorDeactivate unsubscribes with an equivalent delegate for the same method; the two
		// must stay paired.
		this.Encounter.EncounterStateChange += new global::System.EventHandler<global::EncounterStateChangeEventArgs>(this.Encounter_EncounterStateChange);
		this.Contenders = this.Encounter.Contenders.FindAll(delegate(global::Contender iterator)
		{
			return iterator.Empire == this.PlayerControllerRepositoryService.ActivePlayerController.Empire;
		}).ToArray();
		// With none of the active empire's contenders in the encounter, no cursor switch is
		// attempted.
		if (this.Contenders == null || this.Contenders.Length == 0)
		{
			return;
		}
		this.ChangeCursorFromEncounterState(this.Encounter.EncounterState);
		// Generic encounter cursors go straight to the targeting cursor when the active empire's
		// first contender is in the targeting phase; only that first matching contender is
		// checked.
		if (this.Encounter != null && !(this is EncounterTargetingPhaseWorldCursor) && !(this is EncounterSpellCursor))
		{
			for (int i = 0; i < this.Encounter.Contenders.Count; i++)
			{
				if (this.Encounter.Contenders[i].Empire == this.PlayerControllerRepositoryService.ActivePlayerController.Empire)
				{
					if (this.Encounter.Contenders[i].ContenderState == global::ContenderState.TargetingPhaseInProgress)
					{
						CursorService.ChangeCursor(typeof(EncounterTargetingPhaseWorldCursor), this.CursorTarget, this.WorldEncounter);
					}
					break;
				}
			}
		}
	}

	protected virtual void OnCursorDeactivate()
	{
		if (this.Encounter != null)
		{
			this.Encounter.EncounterStateChange -= new global::System.EventHandler<global::EncounterStateChangeEventArgs>(this.Encounter_EncounterStateChange);
			this.Encounter = null;
		}
		this.Contenders = null;
		if (this.WorldEncounter != null)
		{
			this.WorldEncounter.Selected = false;
		}
		this.WorldEncounter = null;
	}

	/// <summary>
	/// Maps the encounter state to a cursor type. BattleHasEnded, and any state not listed, leaves
	/// the type null and goes Back. If the type differs from the current one, the cursor is
	/// switched and the camera focuses on the first own contender.
	/// </summary>
	protected virtual void ChangeCursorFromEncounterState(global::EncounterState encounterState)
	{
		global::System.Type cursorType = null;
		switch (encounterState)
		{
		case global::EncounterState.Deployment:
			cursorType = typeof(EncounterDeploymentWorldCursor);
			break;
		case global::EncounterState.BattleIsPending:
			cursorType = typeof(EncounterWorldCursor);
			break;
		case global::EncounterState.BattleIsInProgress:
			cursorType = typeof(EncounterBattleWorldCursor);
			break;
		case global::EncounterState.BattleIsReporting:
			cursorType = typeof(EncounterWorldCursor);
			break;
		case global::EncounterState.BattleHasEnded:
			cursorType = null;
			break;
		}
		if (cursorType == null)
		{
			this.Back();
		}
		else if (base.GetType() != cursorType)
		{
			CursorService.ChangeCursor(cursorType, this.CursorTarget, this.WorldEncounter);
			if (this.Contenders != null && this.Contenders.Length > 0 && this.Contenders[0] != null)
			{
				this.Focus(this.Contenders[0].WorldPositionable, true);
			}
		}
	}

	protected override void OnSelectionChanged(global::Cyrotor.Unity.View.CursorTarget[] cursorTargets, global::System.Collections.Generic.List<global::Cyrotor.Unity.View.CursorTarget> selectedCursorTarget)
	{
		base.OnSelectionChanged(cursorTargets, selectedCursorTarget);
		// Cleared first, so an empty selection, an encounter target or a rejected unit all leave
		// Selection null.
		this.Selection = null;
		if (selectedCursorTarget.Count < 1)
		{
			return;
		}
		if (selectedCursorTarget.Count != 1)
		{
			// Several selections are logged as an error, but the first one is still handled.
			global::Cyrotor.Diagnostics.LogError("Cannot handle more than one selection at a time.");
		}
		if (selectedCursorTarget[0] is EncounterWorldCursorTarget)
		{
			this.Selection = null;
		}
		else
		{
			global::WorldBattleUnitCursorTarget battleUnitTarget = selectedCursorTarget[0] as global::WorldBattleUnitCursorTarget;
			if (battleUnitTarget == null)
			{
				global::Cyrotor.Diagnostics.LogError("Current selection is no world battle unit.");
			}
			else if (this.PlayerControllerRepositoryService != null && this.PlayerControllerRepositoryService.ActivePlayerController != null)
			{
				bool isOwnUnit = false;
				// Only the first contender whose garrison holds the unit decides; the unit is kept
				// if that contender belongs to the active empire.
				foreach (global::Contender contender in this.Encounter.Contenders)
				{
					if (global::System.Linq.Enumerable.Contains<global::Unit>(contender.Garrison.Units, battleUnitTarget.WorldBattleUnit.Unit))
					{
						if (contender.Empire == this.PlayerControllerRepositoryService.ActivePlayerController.Empire)
						{
							isOwnUnit = true;
						}
						break;
					}
				}
				if (isOwnUnit)
				{
					this.Selection = battleUnitTarget;
				}
			}
			else
			{
				// Without a player controller to compare against, any battle unit is accepted.
				this.Selection = battleUnitTarget;
			}
		}
	}

	protected override void HandleEncounterMouseCursor(global::WorldPosition highlightedWorldPosition)
	{
		base.HandleEncounterMouseCursor(highlightedWorldPosition);
		bool isInBattleZone = this.Encounter.BattleZone.Contains(highlightedWorldPosition);
		this.SetMouseCursorKeyStatus(global::EncounterWorldCursor.InCurrentEncounterMouseCursorKey, isInBattleZone);
	}

	/// <summary>
	/// Forwards every encounter state change to the virtual state hook, which subclasses may
	/// override.
	/// </summary>
	private void Encounter_EncounterStateChange(object sender, global::EncounterStateChangeEventArgs e)
	{
		this.ChangeCursorFromEncounterState(e.EncounterState);
	}
}
