/*
 * Turns the round reports produced by the battle simulation into queued playback events on each
 * WorldBattleUnit, then decides which unit plays when. Ignite fills two tables that map each
 * instruction type to a parser, and OnBattleStart creates the bookkeeping lists. ParseRoundReport
 * walks contender reports, unit reports and state reports and sends every instruction through
 * those tables, so each parser enqueues events in the order they should play. After parsing, units
 * waiting on contender actions are announced first. Units with main states are then activated one
 * at a time by round rank as each one's MainStatesFinished arrives, and UnitsReadyForNextRound
 * fires when none remain. RoundExecutionDone is called once every battlefield unit has drained its
 * queue, OnRoundEnd empties the lists between rounds, and Release detaches the death handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Endless.Fantasy.Simulation;

/// <summary>
/// Calls must come in order: Ignite, then OnBattleStart, then the ParseRoundReport variants. The
/// parser tables stay empty until Ignite, so any instruction parsed earlier finds no parser and is
/// dropped. The four unit lists are null until OnBattleStart.
/// </summary>
public class WorldBattleDirector
{
	/// <summary>
	/// Raised through OnUnitActivationStart with the unit and whether it was started with
	/// initiative.
	/// </summary>
	public event EventHandler<WorldBattleDirectorUnitTurnEventArgs> UnitActivationStart;
	/// <summary>
	/// Raised with initiative false for the head of the contender-action list. The unit stays in
	/// that list until DeactivateUnitDrivenByContenderAction removes it.
	/// </summary>
	public event EventHandler<WorldBattleDirectorUnitTurnEventArgs> UnitContenderActionStart;
	/// <summary>
	/// Raised through OnUnitTurnEnd, carrying the IsPlayingHisTurn value read before the turn flag
	/// is cleared.
	/// </summary>
	public event EventHandler<WorldBattleDirectorUnitTurnEventArgs> UnitActivationEnd;
	/// <summary>
	/// Raised by ActivateNextUnit once no unit with main states is left in this round's waiting
	/// list.
	/// </summary>
	public event EventHandler UnitsReadyForNextRound;
	/// <summary>
	/// Raised by OnUnitStateStart and OnUnitStateEnd with the state ID and a Begin or End marker.
	/// </summary>
	public event EventHandler<WorldBattleDirectorUnitStateUpdateEventArgs> UnitStateUpdate;

    /// <summary>
    /// Drops the encounter reference when the garbage collector finalizes the director.
    /// </summary>
    ~WorldBattleDirector()
    {
        this.worldEncounter = null;
    }

	/// <summary>
	/// Starts a unit's turn and listens for the end of its main states. That end calls
	/// WorldBattleUnit_MainStatesFinished, which deactivates the unit and may activate the next
	/// one.
	/// </summary>
	public void ActivateUnit(WorldBattleUnit unit, bool initiative)
	{
		// The membership check keeps a unit that is already running from getting its turn-start
		// notification twice or a second MainStatesFinished subscription.
		if (!this.runningUnits.Contains(unit))
		{
			this.runningUnits.Add(unit);
			// The turn-start notification and its event are raised before the MainStatesFinished
			// handler is attached.
			this.OnUnitTurnStart(unit, initiative);
			unit.MainStatesFinished += new EventHandler<WorldBattleUnitActionsFinishedEventArgs>(this.WorldBattleUnit_MainStatesFinished);
		}
	}

	/// <summary>
	/// Advances the contender-action sequence. The finished unit leaves the list and the next unit
	/// in it is announced, or, when the list is empty, initiative play begins through
	/// ActivateNextUnit.
	/// </summary>
	public void DeactivateUnitDrivenByContenderAction(WorldBattleUnit unit)
	{
		// List.Remove drops only the first occurrence. A unit added once per contender action it
		// leads therefore needs one call per action.
		this.unitsWaitingToPlayContenderActions.Remove(unit);
		this.ActivateNextUnitDrivenByContenderAction();
	}

	/// <summary>
	/// Returns the first encounter unit, in contender order, whose unit GUID matches the
	/// instruction's UnitGUID, or null when no contender has one.
	/// </summary>
	public EncounterUnit GetEncounterUnit(BattleActionUpdateInstruction battleActionUpdateInstruction)
	{
		EncounterUnit encounterUnit = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			// FirstOrDefault yields null for a contender without a match, so the loop moves on to
			// the next contender.
			encounterUnit = this.worldEncounter.WorldContenders[i].Contender.EncounterUnits.FirstOrDefault((EncounterUnit unit) => unit.Unit.GUID == battleActionUpdateInstruction.UnitGUID);
			if (encounterUnit != null)
			{
				return encounterUnit;
			}
		}
		return null;
	}

	/// <summary>
	/// Coroutine that stores the encounter, resolves the positioning service from the running game
	/// and registers every instruction parser.
	/// </summary>
	public IEnumerator Ignite(WorldEncounter worldEncounter, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		IGameService gameService = Services.GetService<IGameService>();
		// The positioning service is used by the move and teleport parsers to turn path steps into
		// orientations and directions.
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Diagnostics.Assert(this.worldPositionningService != null, "Failed to retrieve the world positionning service.");
		this.worldEncounter = worldEncounter;
		// Keys are exact runtime types, and ParseInstruction looks them up with GetType(). A
		// subtype of a registered type therefore finds no parser unless it is registered here too.
		// Dictionary.Add throws on a duplicate key, so Ignite can run only once per director.
		this.parseDelegates.Add(typeof(UnitActionAttackInstruction), new WorldBattleDirector.ParseDelegate(this.ParseAttackInstruction));
		this.parseDelegates.Add(typeof(UnitActionMoveInstruction), new WorldBattleDirector.ParseDelegate(this.ParseMoveInstruction));
		this.parseDelegates.Add(typeof(UnitActionWaitInstruction), new WorldBattleDirector.ParseDelegate(this.ParseWaitInstruction));
		this.parseDelegates.Add(typeof(UnitActionDefendInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefendInstruction));
		// Death, target-death, activation, deactivation and the three prepare instructions share
		// one parser. It only expands their nested instructions and adds a short wait when the
		// instruction is active.
		this.parseDelegates.Add(typeof(UnitActionDeathInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionTargetDeathInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionActivationInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionDeactivationInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionPrepareAttackInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionPrepareHitInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionPrepareDefenseInstruction), new WorldBattleDirector.ParseDelegate(this.ParseDefaultUnitActionInstruction));
		this.parseDelegates.Add(typeof(BattleEffectUpdateInstruction), new WorldBattleDirector.ParseDelegate(this.ParseBattleEffectInstruction));
		this.parseDelegates.Add(typeof(BattleActionAOEInstruction), new WorldBattleDirector.ParseDelegate(this.ParseBattleActionAOEInstruction));
		this.parseDelegates.Add(typeof(BattleActionUpdateInstruction), new WorldBattleDirector.ParseDelegate(this.ParseBattleActionInstruction));
		this.parseDelegates.Add(typeof(UnitActionTeleportInstruction), new WorldBattleDirector.ParseDelegate(this.ParseTeleportInstruction));
		this.parseDelegates.Add(typeof(UnitSpawnInstruction), new WorldBattleDirector.ParseDelegate(this.ParseSpawnInstruction));
		this.parseDelegates.Add(typeof(UnitTargetingIntentionChangedInstruction), new WorldBattleDirector.ParseDelegate(this.ParseTargetingIntentionChangedInstruction));
		this.parseDelegates.Add(typeof(UnitTargetChangeInstruction), new WorldBattleDirector.ParseDelegate(this.ParseTargetChangeInstruction));
		this.parseDelegates.Add(typeof(SimulationPropertyChangeInstruction), new WorldBattleDirector.ParseDelegate(this.ParseSimulationPropertyChangeInstruction));
		this.parseDelegates.Add(typeof(SimulationDescriptorChangeInstruction), new WorldBattleDirector.ParseDelegate(this.ParseSimulationDescriptorChangeInstruction));
		this.parseDelegates.Add(typeof(UnitAddAvailableTargetInstruction), new WorldBattleDirector.ParseDelegate(this.ParseAddAvailableTargetInstruction));
		this.parseDelegates.Add(typeof(UnitReachablePositionsInstruction), new WorldBattleDirector.ParseDelegate(this.ParseReachablePositionsInstruction));
		this.parseDelegates.Add(typeof(UnitPerformDeathInstruction), new WorldBattleDirector.ParseDelegate(this.ParsePerformDeathInstruction));
		this.parseDelegates.Add(typeof(UnitSwitchSidesInstruction), new WorldBattleDirector.ParseDelegate(this.ParseSwitchSidesInstruction));
		// Contender-level instructions use a separate table because their parsers receive a
		// WorldContender rather than a unit. The spell variant needs its own entry because
		// matching is by exact type.
		this.parseContenderDelegates.Add(typeof(ContenderActionInstruction), new WorldBattleDirector.ParseContenderDelegate(this.ParseContenderActionInstruction));
		this.parseContenderDelegates.Add(typeof(ContenderActionSpellInstruction), new WorldBattleDirector.ParseContenderDelegate(this.ParseContenderActionInstruction));
		// Nothing is awaited, so the coroutine completes on its first step.
		yield break;
	}

    /// <summary>
    /// Looks up the visual-effect set named by battleActionOrEffectName and forwards each effect
    /// whose trigger equals actionEventName to the initiator's alteration controller, along with
    /// the target and the linked instruction.
    /// </summary>
    public void NotifyBattleVisualEffectToUnitAndPawns(WorldBattleUnit initiator, WorldBattleUnit target, StaticString actionEventName, StaticString battleActionOrEffectName, IUnitReportInstruction linkedInstruction)
    {
        IDatabase<BattleVisualEffects> database = Databases.GetDatabase<BattleVisualEffects>(false);
        Diagnostics.Assert(database != null);

        BattleVisualEffects battleVisualEffect;
        // An unknown name or an entry without an effect array produces no notification at all.
        if (!database.TryGetValue(battleActionOrEffectName, out battleVisualEffect))
        {
            return;
        }

        if (battleVisualEffect.BattleVisualEffect == null)
        {
            return;
        }


        for (int iBattleActionVisualEffect = 0; iBattleActionVisualEffect < battleVisualEffect.BattleVisualEffect.Length; iBattleActionVisualEffect++)
        {
            BattleVisualEffect battleActionVisualEffect = battleVisualEffect.BattleVisualEffect[iBattleActionVisualEffect];
            // One notification is sent per matching entry. With three effects of which two have
            // this trigger, the controller receives two events.
            if (battleActionVisualEffect.AlterationTrigger == actionEventName)
            {
                // Each matching effect is stamped with the name of its database entry before it is
                // passed on.
                battleActionVisualEffect.BattleVisualEffectName = battleVisualEffect.Name;
                initiator.AlterationController.NotifyEvent(Alteration.Events.AlterationBattleVisualEffect, new object[]
				{
					target,
					battleActionVisualEffect,
                    linkedInstruction
				});
            }
        }
    }   

	/// <summary>
	/// Hooks every unit's death event and creates fresh bookkeeping lists. It must run before the
	/// first ParseRoundReport, which adds to these lists.
	/// </summary>
	public void OnBattleStart()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				worldContender.WorldBattleUnits[j].UnitDie += new EventHandler<WorldBattleUnitDieEventArgs>(this.WorldBattleUnit_UnitDie);
			}
		}
		this.runningUnits = new List<WorldBattleUnit>();
		this.activeUnits = new List<WorldBattleUnit>();
		this.unitsWaitingToPlayThisRound = new List<WorldBattleUnit>();
		this.unitsWaitingToPlayContenderActions = new List<WorldBattleUnit>();
	}

	/// <summary>
	/// Ends a round on every unit of every contender and empties the four lists, so the next
	/// ParseRoundReport starts from nothing.
	/// </summary>
	public void OnRoundEnd()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				worldContender.WorldBattleUnits[j].RoundEnd();
			}
		}
		this.activeUnits.Clear();
		this.runningUnits.Clear();
		this.unitsWaitingToPlayThisRound.Clear();
		this.unitsWaitingToPlayContenderActions.Clear();
	}

	/// <summary>
	/// Reports that a unit state with this ID has ended. Nothing happens when no listener is
	/// attached.
	/// </summary>
	public void OnUnitStateEnd(int stateID)
	{
		if (this.UnitStateUpdate != null)
		{
			this.UnitStateUpdate(this, new WorldBattleDirectorUnitStateUpdateEventArgs(this, stateID, WorldBattleDirectorUnitStateUpdateEventArgs.StateUpdateType.End));
		}
	}

	/// <summary>
	/// Reports that a unit state with this ID has begun. Nothing happens when no listener is
	/// attached.
	/// </summary>
	public void OnUnitStateStart(int stateID)
	{
		if (this.UnitStateUpdate != null)
		{
			this.UnitStateUpdate(this, new WorldBattleDirectorUnitStateUpdateEventArgs(this, stateID, WorldBattleDirectorUnitStateUpdateEventArgs.StateUpdateType.Begin));
		}
	}

	/// <summary>
	/// Raises UnitActivationEnd when someone listens.
	/// </summary>
	public void OnUnitActivationEnd(WorldBattleUnit unit, bool initiative)
	{
		if (this.UnitActivationEnd != null)
		{
			this.UnitActivationEnd(this, new WorldBattleDirectorUnitTurnEventArgs(unit, initiative));
		}
	}

	/// <summary>
	/// Raises UnitActivationStart when someone listens.
	/// </summary>
	public void OnUnitActivationStart(WorldBattleUnit unit, bool initiative)
	{
		if (this.UnitActivationStart != null)
		{
			this.UnitActivationStart(this, new WorldBattleDirectorUnitTurnEventArgs(unit, initiative));
		}
	}

	/// <summary>
	/// Closes a unit's turn by switching off its initiative status effect. For a unit that was
	/// playing its turn, it also releases the targeted marker on its theoretical target.
	/// </summary>
	public void OnUnitTurnEnd(WorldBattleUnit unit)
	{
		unit.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxInitiative, new object[]
		{
			false
		});
		// The flag is read before it is cleared, so the end event reports whether this was an
		// initiative turn.
		bool isPlayingHisTurn = unit.IsPlayingHisTurn;
		if (unit.IsPlayingHisTurn)
		{
			if (unit.TargetTheorical != null)
			{
				unit.TargetTheorical.StopBeingTargeted();
			}
			unit.IsPlayingHisTurn = false;
		}
		this.OnUnitActivationEnd(unit, isPlayingHisTurn);
	}

	/// <summary>
	/// Opens a unit's turn. Only an initiative turn switches on the status effect, marks the unit
	/// as playing and flags its theoretical target as targeted. Without initiative, only the
	/// activation event is raised.
	/// </summary>
	public void OnUnitTurnStart(WorldBattleUnit unit, bool initiative)
	{
		if (initiative)
		{
			unit.AlterationController.NotifyEvent(Alteration.Events.UnitStatusFxInitiative, new object[]
			{
				true
			});
			unit.IsPlayingHisTurn = true;
			if (unit.TargetTheorical != null)
			{
				unit.TargetTheorical.StartBeingTargeted();
			}
		}
		this.OnUnitActivationStart(unit, initiative);
	}

	/// <summary>
	/// Announces the unit now at the head of the contender-action list. The initiative flag in the
	/// event is always false here.
	/// </summary>
	public void OnUnitContenderActionStart(WorldBattleUnit unit)
	{
		if (this.UnitContenderActionStart != null)
		{
			this.UnitContenderActionStart(this, new WorldBattleDirectorUnitTurnEventArgs(unit, false));
		}
	}

	/// <summary>
	/// Converts one round's report into per-unit event queues, builds the initiative and
	/// contender-action lists, and starts playback. OnBattleStart must have created the lists, and
	/// each report GUID is expected to match a known contender and unit.
	/// </summary>
	public void ParseRoundReport(RoundReport roundReport)
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				// Every unit gets RoundStart before any report is parsed, including units that
				// have no entry in this report.
				worldContender.WorldBattleUnits[j].RoundStart();
			}
		}
		// Contender instructions of a contender are parsed before its unit reports.
		// Contender-action events are therefore queued on their reference unit ahead of that
		// unit's own state events.
		for (int i = 0; i < roundReport.RoundContenderReports.Count; i++)
		{
			RoundContenderReport contenderReport = roundReport.RoundContenderReports[i];
			WorldContender worldContender = this.worldEncounter.WorldContenders.Find((WorldContender match) => match.Contender.GUID == contenderReport.ContenderGUID);
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < contenderReport.Instructions.Count; j++)
			{
				IReportInstruction instruction = contenderReport.Instructions[j];
				this.ParseContenderInstruction(worldContender, instruction);
			}
			for (int j = 0; j < contenderReport.RoundUnitReports.Count; j++)
			{
				RoundUnitReport unitReport = contenderReport.RoundUnitReports[j];
				// Units are resolved across the whole encounter here, while the deployment and
				// targeting parsers search only the reporting contender's units.
				WorldBattleUnit worldBattleUnit = this.worldEncounter.GetWorldBattleUnitByGUID(unitReport.UnitGUID);
				Diagnostics.Assert(worldBattleUnit != null);
				worldBattleUnit.UnitReport = unitReport;
				worldBattleUnit.UnitRoundRank = unitReport.UnitRoundRank;
				for (int k = 0; k < unitReport.Instructions.Count; k++)
				{
					IReportInstruction unitInstruction = unitReport.Instructions[k];
					this.ParseInstruction(worldBattleUnit, unitInstruction);
				}
				// Tracks the last state ID a wait was queued for, across all state reports of this
				// unit. Back-to-back synchronizations on the same state therefore produce a single
				// wait.
				int lastSyncedStateID = BattleSimulation.UnitStateInvalidID;
				for (int l = 0; l < unitReport.RoundUnitStateReports.Count; l++)
				{
					RoundUnitStateReport stateReport = unitReport.RoundUnitStateReports[l];
					if (stateReport.StateSynchronizations != null)
					{
						for (int m = 0; m < stateReport.StateSynchronizations.Count; m++)
						{
							BattleUnitState.StateSynchronization stateSynchronization = stateReport.StateSynchronizations[m];
							// With synchronizations on states 4, 4 and 7, two waits are queued,
							// for 4 and for 7. A following state report that syncs on 7 again adds
							// none.
							if (stateSynchronization.StateIDToSyncWith != lastSyncedStateID)
							{
								WorldBattleEventWaitForUnitState waitForUnitStateEvent = new WorldBattleEventWaitForUnitState(worldBattleUnit, stateReport.StateSynchronizations[m].StateIDToSyncWith, stateReport.StateSynchronizations[m].SyncMode, this);
								worldBattleUnit.Enqueue(waitForUnitStateEvent);
								lastSyncedStateID = stateReport.StateSynchronizations[m].StateIDToSyncWith;
							}
						}
					}
					else if (worldBattleUnit.MainStatesToPlayThisRoundCount <= 0)
					{
						// A state without synchronizations waits for the unit's turn only while no
						// main state has been counted yet. For unsynced states [side, main, main],
						// waits precede the first two states but not the third.
						WorldBattleEventWaitForMyTurn waitForMyTurnEvent = new WorldBattleEventWaitForMyTurn(worldBattleUnit, this);
						worldBattleUnit.Enqueue(waitForMyTurnEvent);
					}
					if (stateReport.WaitingForDeath)
					{
						// Queued before the state begins, so the state's events play only after
						// this wait completes.
						WorldBattleEventWaitForDeath waitForDeathEvent = new WorldBattleEventWaitForDeath(worldBattleUnit);
						worldBattleUnit.Enqueue(waitForDeathEvent);
					}
					// Begin and End events bracket the state's own instructions. They carry the
					// director, so the unit can report state boundaries back through it.
					WorldBattleEventBeginUnitState beginUnitStateEvent = new WorldBattleEventBeginUnitState(worldBattleUnit, stateReport.StateID, stateReport.IsMainState, this);
					worldBattleUnit.Enqueue(beginUnitStateEvent);
					if (stateReport.IsMainState)
					{
						// A counter above zero after all states are parsed is what places the unit
						// in the initiative list below.
						worldBattleUnit.MainStatesToPlayThisRoundCount++;
					}
					for (int n = 0; n < stateReport.Instructions.Count; n++)
					{
						IReportInstruction stateInstruction = stateReport.Instructions[n];
						this.ParseInstruction(worldBattleUnit, stateInstruction);
					}
					WorldBattleEventEndUnitState endUnitStateEvent = new WorldBattleEventEndUnitState(worldBattleUnit, stateReport.StateID, stateReport.IsMainState, this);
					worldBattleUnit.Enqueue(endUnitStateEvent);
				}
				if (worldBattleUnit.MainStatesToPlayThisRoundCount > 0)
				{
					// Only units with at least one main state take part in rank-ordered
					// activation.
					this.unitsWaitingToPlayThisRound.Add(worldBattleUnit);
				}
				if (worldBattleUnit.EncounterUnit.IsOnBattlefield)
				{
					// Only units on the battlefield are tracked for end-of-round completion. Each
					// one's AllEventsFinished later removes it from activeUnits.
					worldBattleUnit.AllEventsFinished += new EventHandler<WorldBattleUnitActionsFinishedEventArgs>(this.WorldBattleUnit_AllEventsFinished);
					this.activeUnits.Add(worldBattleUnit);
				}
				if (unitReport.PostRoundInstructions.Count > 0)
				{
					// Post-round instructions are queued behind a wait for the end of the round,
					// so they play only after that wait completes.
					WorldBattleEventWaitForEndRound waitForEndRoundEvent = new WorldBattleEventWaitForEndRound(worldBattleUnit, this);
					worldBattleUnit.Enqueue(waitForEndRoundEvent);
					for (int k = 0; k < unitReport.PostRoundInstructions.Count; k++)
					{
						IReportInstruction postRoundInstruction = unitReport.PostRoundInstructions[k];
						this.ParseInstruction(worldBattleUnit, postRoundInstruction);
					}
				}
			}
		}
		if (this.worldEncounter != null)
		{
			// The encounter is told that ranks changed after all UnitRoundRank values are
			// assigned.
			this.worldEncounter.OnUnitsRoundRankingRefreshed();
		}
		// Ascending rank sets activation order: ranks 3, 1, 2 play as 1, 2, 3. List.Sort is not
		// stable, so units with equal rank have no guaranteed order.
		this.unitsWaitingToPlayThisRound.Sort((WorldBattleUnit unit1, WorldBattleUnit unit2) => unit1.UnitRoundRank.CompareTo(unit2.UnitRoundRank));
		// Contender actions go first, in ascending action ID. Initiative play starts only once
		// that list is exhausted through DeactivateUnitDrivenByContenderAction.
		if (this.unitsWaitingToPlayContenderActions.Count > 0)
		{
			this.unitsWaitingToPlayContenderActions.Sort((WorldBattleUnit unit1, WorldBattleUnit unit2) => unit1.LinkedContenderActionID.CompareTo(unit2.LinkedContenderActionID));
			this.ActivateNextUnitDrivenByContenderAction();
		}
		else
		{
			this.ActivateNextUnit();
		}
	}

	/// <summary>
	/// Applies a deployment-phase report. Each unit is reset with DeploymentStart and given its
	/// report and rank, and its instructions run. No state events are queued and no unit is
	/// activated.
	/// </summary>
	public void ParseRoundReportDeployment(RoundReport roundReport)
	{
		for (int i = 0; i < roundReport.RoundContenderReports.Count; i++)
		{
			RoundContenderReport contenderReport = roundReport.RoundContenderReports[i];
			WorldContender worldContender = this.worldEncounter.WorldContenders.Find((WorldContender match) => match.Contender.GUID == contenderReport.ContenderGUID);
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < contenderReport.RoundUnitReports.Count; j++)
			{
				RoundUnitReport unitReport = contenderReport.RoundUnitReports[j];
				// The unit is searched only within the contender that reported it.
				WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitReport.UnitGUID);
				Diagnostics.Assert(worldBattleUnit != null);
				// DeploymentStart runs before the new report and rank are stored, so anything it
				// resets is overwritten with this round's values afterwards.
				worldBattleUnit.DeploymentStart();
				worldBattleUnit.UnitReport = unitReport;
				worldBattleUnit.UnitRoundRank = unitReport.UnitRoundRank;
				for (int k = 0; k < unitReport.Instructions.Count; k++)
				{
					IReportInstruction instruction = unitReport.Instructions[k];
					this.ParseInstruction(worldBattleUnit, instruction);
				}
			}
		}
		if (this.worldEncounter != null)
		{
			this.worldEncounter.OnUnitsRoundRankingRefreshed();
		}
	}
	/// <summary>
	/// Applies a targeting-phase report the same way as deployment. After each unit's instructions
	/// are parsed, its alteration controller is asked to show the unit's targeting.
	/// </summary>
	public void ParseRoundReportTargeting(RoundReport roundReport)
	{
		for (int i = 0; i < roundReport.RoundContenderReports.Count; i++)
		{
			RoundContenderReport contenderReport = roundReport.RoundContenderReports[i];
			WorldContender worldContender = this.worldEncounter.WorldContenders.Find((WorldContender match) => match.Contender.GUID == contenderReport.ContenderGUID);
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < contenderReport.RoundUnitReports.Count; j++)
			{
				RoundUnitReport unitReport = contenderReport.RoundUnitReports[j];
				WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitReport.UnitGUID);
				Diagnostics.Assert(worldBattleUnit != null);
				worldBattleUnit.TargetingPhaseStart();
				worldBattleUnit.UnitReport = unitReport;
				worldBattleUnit.UnitRoundRank = unitReport.UnitRoundRank;
				for (int k = 0; k < unitReport.Instructions.Count; k++)
				{
					IReportInstruction instruction = unitReport.Instructions[k];
					this.ParseInstruction(worldBattleUnit, instruction);
				}
				// Raised only after all of this unit's instructions, so the display reflects any
				// target or intention changes they applied.
				worldBattleUnit.AlterationController.NotifyEvent(Alteration.Events.DisplayUnitTargeting, new object[0]);
			}
		}
		if (this.worldEncounter != null)
		{
			this.worldEncounter.OnUnitsRoundRankingRefreshed();
		}
	}

	/// <summary>
	/// Detaches the death handler from every unit and drops the encounter and service references.
	/// Any later call that walks the encounter throws a NullReferenceException.
	/// </summary>
	public void Release()
	{
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			WorldContender worldContender = this.worldEncounter.WorldContenders[i];
			Diagnostics.Assert(worldContender != null);
			for (int j = 0; j < worldContender.WorldBattleUnits.Count; j++)
			{
				// A freshly built delegate removes the earlier subscription because delegates
				// compare equal by target and method.
				worldContender.WorldBattleUnits[j].UnitDie -= new EventHandler<WorldBattleUnitDieEventArgs>(this.WorldBattleUnit_UnitDie);
			}
		}
		this.worldEncounter = null;
		this.worldPositionningService = null;
	}

	/// <summary>
	/// Queues an idle animation flag, with zero delay, on every pawn of every unit, whether or not
	/// the pawn is alive.
	/// </summary>
	public void Report()
	{
		for (int indexContender = 0; indexContender < this.worldEncounter.WorldContenders.Count; indexContender++)
		{
			for (int indexUnit = 0; indexUnit < this.worldEncounter.WorldContenders[indexContender].WorldBattleUnits.Count; indexUnit++)
			{
				for (int indexPawn = 0; indexPawn < this.worldEncounter.WorldContenders[indexContender].WorldBattleUnits[indexUnit].WorldPawns.Length; indexPawn++)
				{
					this.worldEncounter.WorldContenders[indexContender].WorldBattleUnits[indexUnit].WorldPawns[indexPawn].Enqueue(new WorldBattleEventPawnFlags(this.worldEncounter.WorldContenders[indexContender].WorldBattleUnits[indexUnit].WorldPawns[indexPawn], WorldPawnAnimatorConstraint.PawnFlags.Idle, 0f));
				}
			}
		}
	}

	protected void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs args)
	{
	}

	/// <summary>
	/// Runs when a unit's main states have all played. It closes the turn first and then
	/// deactivates the unit, which may start the next one.
	/// </summary>
	protected void WorldBattleUnit_MainStatesFinished(object sender, WorldBattleUnitActionsFinishedEventArgs args)
	{
		this.OnUnitTurnEnd(args.BattleUnit);
		this.DeactivateUnit(args.BattleUnit);
	}

	/// <summary>
	/// Runs when a battlefield unit has played its whole queue. When the last tracked unit
	/// finishes, the encounter is told the round's execution is done. This handler is the only
	/// place in this class that makes that call.
	/// </summary>
	protected void WorldBattleUnit_AllEventsFinished(object sender, WorldBattleUnitActionsFinishedEventArgs args)
	{
		this.activeUnits.Remove(args.BattleUnit);
		// Unsubscribing here keeps a unit reused in a later round from triggering this handler
		// twice.
		args.BattleUnit.AllEventsFinished -= new EventHandler<WorldBattleUnitActionsFinishedEventArgs>(this.WorldBattleUnit_AllEventsFinished);
		if (this.activeUnits.Count == 0)
		{
			this.worldEncounter.RoundExecutionDone();
		}
	}

	/// <summary>
	/// Announces the first unit in the contender-action list without removing it, or falls through
	/// to initiative play when the list is empty.
	/// </summary>
	private void ActivateNextUnitDrivenByContenderAction()
	{
		if (this.unitsWaitingToPlayContenderActions.Count == 0)
		{
			this.ActivateNextUnit();
			return;
		}
		this.OnUnitContenderActionStart(this.unitsWaitingToPlayContenderActions[0]);
	}

	/// <summary>
	/// Activates the lowest-ranked waiting unit, or signals UnitsReadyForNextRound when the list is
	/// empty. The unit stays in the list until DeactivateUnit removes it.
	/// </summary>
	private void ActivateNextUnit()
	{
		if (this.unitsWaitingToPlayThisRound.Count == 0)
		{
			if (this.UnitsReadyForNextRound != null)
			{
				this.UnitsReadyForNextRound(this, new EventArgs());
			}
			return;
		}
		this.ActivateUnit(this.unitsWaitingToPlayThisRound[0], true);
	}

	/// <summary>
	/// Removes a finished unit from both the waiting and running lists and detaches its
	/// MainStatesFinished handler. The next unit starts only once no unit is running.
	/// </summary>
	private void DeactivateUnit(WorldBattleUnit unit)
	{
		this.unitsWaitingToPlayThisRound.Remove(unit);
		this.runningUnits.Remove(unit);
		unit.MainStatesFinished -= new EventHandler<WorldBattleUnitActionsFinishedEventArgs>(this.WorldBattleUnit_MainStatesFinished);
		if (this.runningUnits.Count == 0)
		{
			this.ActivateNextUnit();
		}
	}

	/// <summary>
	/// Dispatches a contender instruction by its exact runtime type. Types without a registered
	/// parser are skipped silently.
	/// </summary>
	private void ParseContenderInstruction(WorldContender contender, IReportInstruction instruction)
	{
		WorldBattleDirector.ParseContenderDelegate parseContenderDelegate;
		if (this.parseContenderDelegates.TryGetValue(instruction.GetType(), out parseContenderDelegate))
		{
			parseContenderDelegate(contender, instruction);
		}
	}

	/// <summary>
	/// Dispatches a unit instruction by its exact runtime type. Unregistered types are skipped
	/// silently, so nested instructions of such types are never reached.
	/// </summary>
	private void ParseInstruction(WorldBattleUnit unit, IReportInstruction instruction)
	{
		WorldBattleDirector.ParseDelegate parseDelegate;
		if (this.parseDelegates.TryGetValue(instruction.GetType(), out parseDelegate))
		{
			parseDelegate(unit, instruction);
		}
	}

	/// <summary>
	/// Queues a move along the reported path, preceded by the move's nested pre-action instructions
	/// and followed by its post-action instructions. The path needs at least two steps because the
	/// first step's orientation is derived from positions 0 and 1.
	/// </summary>
	private void ParseMoveInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionMoveInstruction unitActionMoveInstruction = reportInstruction as UnitActionMoveInstruction;
		Diagnostics.Assert(unitActionMoveInstruction != null, "The instruction is not a move instruction.");
		Diagnostics.Assert(unitActionMoveInstruction.Path != null, "The move instruction has no path.");
		Diagnostics.Assert(unitActionMoveInstruction.Path.Length >= 2, "The move instruction path is to short.");
		// Only a unit not already in Normal formation is switched to it, rebuilt for its pawn
		// count. The reorientation check below runs only in that case.
		if (worldBattleUnit.WorldFormation.Type != WorldFormation.WorldFormationType.Normal)
		{
			worldBattleUnit.WorldFormation = WorldFormation.GetFormation(worldBattleUnit.WorldOrientation, worldBattleUnit.WorldPawns.Length, WorldFormation.WorldFormationType.Normal);
			WorldOrientation orientation = this.worldPositionningService.GetOrientation(unitActionMoveInstruction.Path[0], unitActionMoveInstruction.Path[1]);
			// Orientations are compared as numbers. A current orientation of 2 against a path
			// orientation of 3 differs by 1 and is left alone, while 0 against 3 differs by 3 and
			// reorients the formation toward the first step.
			if (Mathf.Abs(worldBattleUnit.WorldOrientation - orientation) > 1)
			{
				Vector2 direction = this.worldPositionningService.GetDirection(unitActionMoveInstruction.Path[0], unitActionMoveInstruction.Path[1]);
				worldBattleUnit.Reoriente(worldBattleUnit.WorldFormation, direction);
			}
		}
		// Pre-action instructions are queued before the move event so they play first.
		this.ParseActionInstructions(worldBattleUnit, unitActionMoveInstruction.UnitActionsInstructions, null);
		WorldBattleEventMove instruction = new WorldBattleEventMove(worldBattleUnit, unitActionMoveInstruction.Path)
		{
			FinalOrientation = unitActionMoveInstruction.FinalOrientation
		};
		worldBattleUnit.Enqueue(instruction);
		this.ParseActionInstructions(worldBattleUnit, unitActionMoveInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Queues a teleport as a move event along the path, with the same nested pre- and post-actions
	/// as a move. Reorientation here does not depend on the formation type.
	/// </summary>
	private void ParseTeleportInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionTeleportInstruction unitActionTeleportInstruction = reportInstruction as UnitActionTeleportInstruction;
		Diagnostics.Assert(unitActionTeleportInstruction != null, "The instruction is not a teleport instruction.");
		Diagnostics.Assert(unitActionTeleportInstruction.Path != null, "The teleport instruction has no path.");
		Diagnostics.Assert(unitActionTeleportInstruction.Path.Length >= 2, "The teleport instruction path is to short.");
		WorldOrientation orientation = this.worldPositionningService.GetOrientation(unitActionTeleportInstruction.Path[0], unitActionTeleportInstruction.Path[1]);
		if (Mathf.Abs(worldBattleUnit.WorldOrientation - orientation) > 1)
		{
			Vector2 direction = this.worldPositionningService.GetDirection(unitActionTeleportInstruction.Path[0], unitActionTeleportInstruction.Path[1]);
			worldBattleUnit.Reoriente(worldBattleUnit.WorldFormation, direction);
		}
		this.ParseActionInstructions(worldBattleUnit, unitActionTeleportInstruction.UnitActionsInstructions, null);
		// The final orientation is that of the first path step, not a value from the instruction.
		WorldBattleEventMove instruction = new WorldBattleEventMove(worldBattleUnit, unitActionTeleportInstruction.Path)
		{
			FinalOrientation = orientation
		};
		worldBattleUnit.Enqueue(instruction);
		this.ParseActionInstructions(worldBattleUnit, unitActionTeleportInstruction.PostUnitActionsInstructions, null);
		// Living pawns each get an idle flag in their own queues after the unit's events are
		// queued. Dead pawns are skipped.
		for (int i = 0; i < worldBattleUnit.WorldPawns.Length; i++)
		{
			if (worldBattleUnit.WorldPawns[i].IsAlive)
			{
				WorldBattleEventPawnFlags pawnIdleEvent = new WorldBattleEventPawnFlags(worldBattleUnit.WorldPawns[i], WorldPawnAnimatorConstraint.PawnFlags.Idle, 0f);
				worldBattleUnit.WorldPawns[i].Enqueue(pawnIdleEvent);
			}
		}
	}

	/// <summary>
	/// Queues the side switch as a single event carrying the whole instruction.
	/// </summary>
	private void ParseSwitchSidesInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitSwitchSidesInstruction unitSwitchSidesInstruction = reportInstruction as UnitSwitchSidesInstruction;
		Diagnostics.Assert(unitSwitchSidesInstruction != null, "The instruction is not a switch sides instruction.");
		WorldBattleEventSwitchSides instruction = new WorldBattleEventSwitchSides(worldBattleUnit, unitSwitchSidesInstruction);
		worldBattleUnit.Enqueue(instruction);
	}

	/// <summary>
	/// Resolves the attack's target by GUID across all contenders and queues the attack between its
	/// nested pre- and post-actions.
	/// </summary>
	private void ParseAttackInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionAttackInstruction attackInstruction = reportInstruction as UnitActionAttackInstruction;
		Diagnostics.Assert(attackInstruction != null, "The instruction is not a attack instruction.");
		WorldBattleUnit targetUnit = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			targetUnit = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == attackInstruction.TargetUnitGUID);
			if (targetUnit != null)
			{
				break;
			}
		}
		// A target matching no unit drops the whole attack, including its nested instructions.
		if (targetUnit == null)
		{
			return;
		}
		// The current target is set during parsing, before the queued attack plays.
		worldBattleUnit.TargetCurrent = targetUnit;
		this.ParseActionInstructions(worldBattleUnit, attackInstruction.UnitActionsInstructions, null);
		WorldBattleEventAttack instruction = new WorldBattleEventAttack(worldBattleUnit, targetUnit, attackInstruction);
		worldBattleUnit.Enqueue(instruction);
		this.ParseActionInstructions(worldBattleUnit, attackInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Flattens each group's report instructions in list order and parses them for the same unit,
	/// which can recurse through ParseInstruction. When instructionPreferredType is given, only
	/// instructions of exactly that type are parsed. Every caller shown here passes null.
	/// </summary>
	private void ParseActionInstructions(WorldBattleUnit worldBattleUnit, List<UnitActionInstruction.UnitActionInstructions> actionInstructionsList, Type instructionPreferredType = null)
	{
		for (int i = 0; i < actionInstructionsList.Count; i++)
		{
			UnitActionInstruction.UnitActionInstructions unitActionInstructions = actionInstructionsList[i];
			for (int j = 0; j < unitActionInstructions.ReportInstructions.Length; j++)
			{
				IReportInstruction reportInstruction = unitActionInstructions.ReportInstructions[j];
				if (instructionPreferredType == null || reportInstruction.GetType() == instructionPreferredType)
				{
					this.ParseInstruction(worldBattleUnit, reportInstruction);
				}
			}
		}
	}

	/// <summary>
	/// Shared parser for instruction types that need no event of their own. It expands nested pre-
	/// and post-actions around an optional pause.
	/// </summary>
	private void ParseDefaultUnitActionInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionInstruction unitActionInstruction = reportInstruction as UnitActionInstruction;
		this.ParseActionInstructions(worldBattleUnit, unitActionInstruction.UnitActionsInstructions, null);
		// Active instructions get a fixed 0.15 second wait between their pre- and post-actions.
		// Inactive ones add no time.
		if (unitActionInstruction.IsActive)
		{
			WorldBattleEventWait instruction = new WorldBattleEventWait(worldBattleUnit)
			{
				Duration = 0.15f
			};
			worldBattleUnit.Enqueue(instruction);
		}
		this.ParseActionInstructions(worldBattleUnit, unitActionInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Resolves the attacker by GUID across all contenders, makes it the defender's current target,
	/// and queues the defense with its nested actions.
	/// </summary>
	private void ParseDefendInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionDefendInstruction unitActionDefendInstruction = reportInstruction as UnitActionDefendInstruction;
		Diagnostics.Assert(unitActionDefendInstruction != null, "The instruction is not a defense instruction.");
		WorldBattleUnit attackerUnit = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			attackerUnit = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitActionDefendInstruction.AttackerGUID);
			if (attackerUnit != null)
			{
				break;
			}
		}
		Diagnostics.Assert(attackerUnit != null, "Invalid null main attacker unit.");
		Diagnostics.Assert(worldBattleUnit.WorldPosition != attackerUnit.WorldPosition, "The defender can't strike back to himself.");
		worldBattleUnit.TargetCurrent = attackerUnit;
		this.ParseActionInstructions(worldBattleUnit, unitActionDefendInstruction.UnitActionsInstructions, null);
		// Only the first strike-back is expanded; any further entries are not parsed here.
		if (unitActionDefendInstruction.StrikeBacks.Length > 0)
		{
			this.ParseActionInstructions(worldBattleUnit, unitActionDefendInstruction.StrikeBacks[0].UnitActionsInstructions, null);
		}
		// Resulting order: defense pre-actions, strike-back pre-actions, the defense event,
		// strike-back post-actions, then defense post-actions.
		WorldBattleEventDefense instruction = new WorldBattleEventDefense(worldBattleUnit, attackerUnit, unitActionDefendInstruction);
		worldBattleUnit.Enqueue(instruction);
		if (unitActionDefendInstruction.StrikeBacks.Length > 0)
		{
			this.ParseActionInstructions(worldBattleUnit, unitActionDefendInstruction.StrikeBacks[0].PostUnitActionsInstructions, null);
		}
		this.ParseActionInstructions(worldBattleUnit, unitActionDefendInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Queues a wait with the event's default duration between the instruction's nested pre- and
	/// post-actions.
	/// </summary>
	private void ParseWaitInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		UnitActionWaitInstruction unitActionWaitInstruction = reportInstruction as UnitActionWaitInstruction;
		Diagnostics.Assert(unitActionWaitInstruction != null, "The instruction is not a wait instruction.");
		this.ParseActionInstructions(worldBattleUnit, unitActionWaitInstruction.UnitActionsInstructions, null);
		WorldBattleEventWait instruction = new WorldBattleEventWait(worldBattleUnit);
		worldBattleUnit.Enqueue(instruction);
		this.ParseActionInstructions(worldBattleUnit, unitActionWaitInstruction.PostUnitActionsInstructions, null);
	}

	/// <summary>
	/// Queues the area-of-effect action as one event on the acting unit.
	/// </summary>
	private void ParseBattleActionAOEInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		BattleActionAOEInstruction battleActionAOEInstruction = reportInstruction as BattleActionAOEInstruction;
		Diagnostics.Assert(battleActionAOEInstruction != null, "The instruction is not a battle action AOE instruction.");
		WorldBattleEventBattleActionAOE instruction = new WorldBattleEventBattleActionAOE(worldBattleUnit, battleActionAOEInstruction);
		worldBattleUnit.Enqueue(instruction);
	}

	/// <summary>
	/// Queues a battle-effect event for a resolved target, then its nested effects. For a finished
	/// effect, the other nested instructions follow, and an optional forced pause comes last.
	/// </summary>
	private void ParseBattleEffectInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		BattleEffectUpdateInstruction battleEffectUpdateInstruction = reportInstruction as BattleEffectUpdateInstruction;
		Diagnostics.Assert(battleEffectUpdateInstruction != null, "The instruction is not a battle effect instruction.");
		
		// An invalid target GUID, or one matching no unit, skips the instruction and everything
		// nested in it.
		if (battleEffectUpdateInstruction.TargetGUID.IsValid)
		{
			WorldBattleUnit targetUnit = null;
			for (int iContender = 0; iContender < this.worldEncounter.WorldContenders.Count; iContender++)
			{
				targetUnit = this.worldEncounter.WorldContenders[iContender].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == battleEffectUpdateInstruction.TargetGUID);
				if (targetUnit != null)
				{
					break;
				}
			}
			if (targetUnit == null)
			{
				return;
			}
			WorldBattleEventBattleEffect instruction = new WorldBattleEventBattleEffect(worldBattleUnit, targetUnit, battleEffectUpdateInstruction, this);
			worldBattleUnit.Enqueue(instruction);

            if (battleEffectUpdateInstruction.ReportInstructions != null)
            {
                for (int index = 0; index < battleEffectUpdateInstruction.ReportInstructions.Count; index++)
                {
                    // Nested effects are parsed first. When the state is Finished, the loop below
                    // parses the remaining nested instructions.
                    if (battleEffectUpdateInstruction.ReportInstructions[index] is BattleEffectUpdateInstruction)
                    {
                        this.ParseBattleEffectInstruction(worldBattleUnit, battleEffectUpdateInstruction.ReportInstructions[index]);
                    }
                }
            }

			// A finished effect nesting [effect A, move X, effect B] queues itself, A, B, then X.
			// Unfinished, it queues itself, A and B, and X is never parsed.
			if (battleEffectUpdateInstruction.BattleEffectState == BattleEffect.State.Finished && battleEffectUpdateInstruction.ReportInstructions != null)
			{
				for (int j = 0; j < battleEffectUpdateInstruction.ReportInstructions.Count; j++)
				{
					IReportInstruction nestedInstruction = battleEffectUpdateInstruction.ReportInstructions[j];
					if (!(nestedInstruction is BattleEffectUpdateInstruction))
					{
						this.ParseInstruction(worldBattleUnit, nestedInstruction);
					}
				}
			}
			
			// A positive forced duration adds a wait of that many seconds after everything else
			// this instruction queued.
			if (battleEffectUpdateInstruction.RealizationForcedDuration > 0f)
			{
				WorldBattleEventWait waitEvent = new WorldBattleEventWait(worldBattleUnit)
				{
					Duration = battleEffectUpdateInstruction.RealizationForcedDuration
				};
				worldBattleUnit.Enqueue(waitEvent);
			}
		}
	}

	/// <summary>
	/// Queues the battle action as one event. The director is handed in, so the event can call back
	/// into it.
	/// </summary>
	private void ParseBattleActionInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction reportInstruction)
	{
		BattleActionUpdateInstruction battleActionUpdateInstruction = reportInstruction as BattleActionUpdateInstruction;
		Diagnostics.Assert(battleActionUpdateInstruction != null, "The instruction is not a battle action instruction.");
		WorldBattleEventBattleAction instruction = new WorldBattleEventBattleAction(worldBattleUnit, battleActionUpdateInstruction, this);
		worldBattleUnit.Enqueue(instruction);
	}

	/// <summary>
	/// Spawns immediately during parsing rather than through the queue, so the unit is placed
	/// before any queued event plays.
	/// </summary>
	private void ParseSpawnInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitSpawnInstruction unitSpawnInstruction = instruction as UnitSpawnInstruction;
		Diagnostics.Assert(unitSpawnInstruction != null);
		worldBattleUnit.Spawn(unitSpawnInstruction.SpawnPosition);
	}

	/// <summary>
	/// Applies the new targeting intention to the owning contender at parse time, not through the
	/// queue.
	/// </summary>
	private void ParseTargetingIntentionChangedInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitTargetingIntentionChangedInstruction unitTargetingIntentionChangedInstruction = instruction as UnitTargetingIntentionChangedInstruction;
		Diagnostics.Assert(unitTargetingIntentionChangedInstruction != null);
		worldBattleUnit.EncounterUnit.Contender.SetTargetingIntentionForUnit(worldBattleUnit.Unit.GUID, unitTargetingIntentionChangedInstruction.TargetingIntention, null);
	}

	/// <summary>
	/// Resolves the new target across all contenders and queues the change. A GUID matching no unit
	/// still queues the event, with a null target.
	/// </summary>
	private void ParseTargetChangeInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitTargetChangeInstruction unitTargetChangeInstruction = instruction as UnitTargetChangeInstruction;
		Diagnostics.Assert(unitTargetChangeInstruction != null);
		WorldBattleUnit targetUnit = null;
		for (int i = 0; i < this.worldEncounter.WorldContenders.Count; i++)
		{
			targetUnit = this.worldEncounter.WorldContenders[i].WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == unitTargetChangeInstruction.TargetUnitGUID);
			if (targetUnit != null)
			{
				break;
			}
		}
		WorldBattleEventSetTarget setTargetEvent = new WorldBattleEventSetTarget(worldBattleUnit, targetUnit);
		worldBattleUnit.Enqueue(setTargetEvent);
	}

	/// <summary>
	/// The event goes into the reporting unit's queue, while the unit whose property changes is
	/// resolved from the instruction's own GUID and may differ.
	/// </summary>
	private void ParseSimulationPropertyChangeInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		SimulationPropertyChangeInstruction simulationPropertyChangeInstruction = instruction as SimulationPropertyChangeInstruction;
		Diagnostics.Assert(simulationPropertyChangeInstruction != null);
		WorldBattleUnit targetUnit = this.worldEncounter.GetWorldBattleUnitByGUID(simulationPropertyChangeInstruction.UnitGUID);
		WorldBattleEventSimulationPropertyChange propertyChangeEvent = new WorldBattleEventSimulationPropertyChange(worldBattleUnit, simulationPropertyChangeInstruction, targetUnit);
		worldBattleUnit.Enqueue(propertyChangeEvent);
	}

	/// <summary>
	/// Like the property change, the event is queued on the reporting unit and carries the unit
	/// resolved from the instruction's GUID.
	/// </summary>
	private void ParseSimulationDescriptorChangeInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		SimulationDescriptorChangeInstruction simulationDescriptorChangeInstruction = instruction as SimulationDescriptorChangeInstruction;
		Diagnostics.Assert(simulationDescriptorChangeInstruction != null);
		WorldBattleUnit targetUnit = this.worldEncounter.GetWorldBattleUnitByGUID(simulationDescriptorChangeInstruction.UnitGUID);
		WorldBattleEventSimulationDescriptorChange descriptorChangeEvent = new WorldBattleEventSimulationDescriptorChange(worldBattleUnit, simulationDescriptorChangeInstruction, targetUnit);
		worldBattleUnit.Enqueue(descriptorChangeEvent);
	}

	/// <summary>
	/// Adds the target at parse time; nothing is queued.
	/// </summary>
	private void ParseAddAvailableTargetInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitAddAvailableTargetInstruction unitAddAvailableTargetInstruction = instruction as UnitAddAvailableTargetInstruction;
		Diagnostics.Assert(unitAddAvailableTargetInstruction != null);
		worldBattleUnit.AddAvailableTarget(unitAddAvailableTargetInstruction.AvailableTarget);
	}

	/// <summary>
	/// Replaces the unit's reachable positions at parse time with an array copy of the reported
	/// collection.
	/// </summary>
	private void ParseReachablePositionsInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitReachablePositionsInstruction unitReachablePositionsInstruction = instruction as UnitReachablePositionsInstruction;
		Diagnostics.Assert(unitReachablePositionsInstruction != null);
		worldBattleUnit.ReachablePositions = unitReachablePositionsInstruction.ReachablePositions.ToArray();
	}

	/// <summary>
	/// Queues the death performance. The killer is passed when its GUID resolves to a unit and is
	/// null otherwise.
	/// </summary>
	private void ParsePerformDeathInstruction(WorldBattleUnit worldBattleUnit, IReportInstruction instruction)
	{
		UnitPerformDeathInstruction unitPerformDeathInstruction = instruction as UnitPerformDeathInstruction;
		Diagnostics.Assert(unitPerformDeathInstruction != null);
		Unit murderer = null;
		WorldBattleUnit killerUnit = this.worldEncounter.GetWorldBattleUnitByGUID(unitPerformDeathInstruction.KillerUnitGUID);
		if (killerUnit != null)
		{
			murderer = killerUnit.Unit;
		}
		WorldBattleEventPerformDeath performDeathEvent = new WorldBattleEventPerformDeath(worldBattleUnit, murderer);
		worldBattleUnit.Enqueue(performDeathEvent);
	}

	/// <summary>
	/// Builds the event block for one contender action on the contender's reference unit and adds
	/// that unit to the contender-action list. A missing reference unit is logged and the action is
	/// dropped.
	/// </summary>
	private void ParseContenderActionInstruction(WorldContender worldContender, IReportInstruction instruction)
	{
		ContenderActionInstruction contenderActionInstruction = instruction as ContenderActionInstruction;
		Diagnostics.Assert(contenderActionInstruction != null);
		WorldBattleUnit worldBattleUnit = worldContender.WorldBattleUnits.Find((WorldBattleUnit match) => match.Unit.GUID == contenderActionInstruction.ReferenceUnitGUID);
		if (worldBattleUnit == null)
		{
			Diagnostics.LogError("The contender {0} has no available unit to execute the instruction {1}", new object[]
			{
				worldContender.Contender.GUID,
				instruction.GetType()
			});
			return;
		}
		// Queue order: wait for the action's turn, begin the action, begin a non-main state keyed
		// by ActionID, the nested instructions, end the state, end the action.
		WorldBattleEventWaitForContenderAction waitForContenderActionEvent = new WorldBattleEventWaitForContenderAction(worldBattleUnit, this);
		worldBattleUnit.Enqueue(waitForContenderActionEvent);
		WorldBattleEventBeginContenderAction beginContenderActionEvent = new WorldBattleEventBeginContenderAction(worldBattleUnit, contenderActionInstruction, this);
		worldBattleUnit.Enqueue(beginContenderActionEvent);
		WorldBattleEventBeginUnitState beginUnitStateEvent = new WorldBattleEventBeginUnitState(worldBattleUnit, contenderActionInstruction.ActionID, false, this);
		worldBattleUnit.Enqueue(beginUnitStateEvent);
		for (int i = 0; i < contenderActionInstruction.ReportInstructions.Count; i++)
		{
			this.ParseInstruction(worldBattleUnit, contenderActionInstruction.ReportInstructions[i]);
		}
		WorldBattleEventEndUnitState endUnitStateEvent = new WorldBattleEventEndUnitState(worldBattleUnit, contenderActionInstruction.ActionID, false, this);
		worldBattleUnit.Enqueue(endUnitStateEvent);
		WorldBattleEventEndContenderAction endContenderActionEvent = new WorldBattleEventEndContenderAction(worldBattleUnit, this);
		worldBattleUnit.Enqueue(endContenderActionEvent);
		// A unit referenced by several actions is added once per action, and its
		// LinkedContenderActionID keeps the last ActionID. Every one of its entries sorts by that
		// value.
		worldBattleUnit.LinkedContenderActionID = contenderActionInstruction.ActionID;
		this.unitsWaitingToPlayContenderActions.Add(worldBattleUnit);
	}

	/// <summary>
	/// Unit instruction parsers keyed by exact instruction type, filled by Ignite.
	/// </summary>
	private Dictionary<Type, WorldBattleDirector.ParseDelegate> parseDelegates = new Dictionary<Type, WorldBattleDirector.ParseDelegate>();

	/// <summary>
	/// Contender instruction parsers keyed by exact instruction type, filled by Ignite.
	/// </summary>
	private Dictionary<Type, WorldBattleDirector.ParseContenderDelegate> parseContenderDelegates = new Dictionary<Type, WorldBattleDirector.ParseContenderDelegate>();

	/// <summary>
	/// Battlefield units whose event queues have not finished this round. Emptying it triggers
	/// RoundExecutionDone.
	/// </summary>
	private List<WorldBattleUnit> activeUnits;

	/// <summary>
	/// Positioning service resolved in Ignite and cleared by Release.
	/// </summary>
	private IWorldPositionningService worldPositionningService;

	/// <summary>
	/// The encounter whose contenders and units every method walks. It is null before Ignite and
	/// after Release.
	/// </summary>
	private WorldEncounter worldEncounter;

	/// <summary>
	/// Units with main states this round, sorted by ascending rank. Index 0 is the next unit to
	/// activate.
	/// </summary>
	private List<WorldBattleUnit> unitsWaitingToPlayThisRound;

	/// <summary>
	/// Units leading contender actions this round, sorted by ascending LinkedContenderActionID.
	/// Index 0 is the next unit announced.
	/// </summary>
	private List<WorldBattleUnit> unitsWaitingToPlayContenderActions;

	/// <summary>
	/// Units whose main states are playing. A new unit is activated only when this list becomes
	/// empty.
	/// </summary>
	private List<WorldBattleUnit> runningUnits;

	/// <summary>
	/// Signature of a unit-level instruction parser.
	/// </summary>
	private delegate void ParseDelegate(WorldBattleUnit unit, IReportInstruction instruction);

	/// <summary>
	/// Signature of a contender-level instruction parser.
	/// </summary>
	private delegate void ParseContenderDelegate(WorldContender contender, IReportInstruction instruction);
}
