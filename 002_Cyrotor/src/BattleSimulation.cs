using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Random = Cyrotor.Utilities.Random;

/// <summary>
/// The server's simulation of an encounter's battle, driven by the BattleController: one army for
/// each contender, one battle unit for each unit of its garrison when it takes part in the battle
/// (working on a copy of the unit's simulation object), placed by the contenders' deployments; then
/// a targeting phase and rounds, each giving a report that the clients play. The army actions (the
/// spells) the contenders give are played at the start of the next round.
/// <para>A round: every unit on the battlefield that can play takes its turn, by initiative
/// (highest first); it picks its target (the one its contender's targeting intention names, or the
/// nearest enemy it can reach, the weakest first), walks towards it within its battle movement and
/// strikes it once within range. A struck unit that survives a melee blow strikes back if it can
/// counter. A hit is critical (x1.5 damage), normal or glancing (x0.5) by a draw weighted by the
/// attacker's Attack against the defender's Defense; the defender's Armor is taken off the damage.
/// The battle actions of the units (attack, defense, hit, death, ...) are cast as they happen.</para>
/// </summary>
[Diagnostics.Tag("BattleSimulation")]
public class BattleSimulation : IDisposable
{
	/// <summary>
	/// The ID of no unit state.
	/// </summary>
	public const int UnitStateInvalidID = -1;

	private const float CriticalDamageFactor = 1.5f;
	private const float GlancingDamageFactor = 0.5f;
	private const float HitTypeChanceScale = 0.3f;

	private readonly HashSet<StaticString> appliedDescriptors = new HashSet<StaticString>();
	private readonly List<KeyValuePair<BattleContender, BattleArmyAction>> armyActions = new List<KeyValuePair<BattleContender, BattleArmyAction>>();
	private readonly BattleEncounter encounter;
	private readonly Dictionary<WorldPosition, List<BattleActionGround>> groundActions = new Dictionary<WorldPosition, List<BattleActionGround>>();
	private readonly IPathfindingService pathfindingService;
	private readonly IWorldPositionningService worldPositionningService;
	private readonly World world;
	private BattleZone battleZone;
	private int nextContenderActionID;
	private int nextStateID;
	private bool roundInitialized;

	public BattleSimulation(World world, BattleEncounter encounter, Random random)
	{
		if (world == null)
		{
			throw new ArgumentNullException("world");
		}

		if (encounter == null)
		{
			throw new ArgumentNullException("encounter");
		}

		if (random == null)
		{
			throw new ArgumentNullException("random");
		}

		this.world = world;
		this.encounter = encounter;
		this.BattleSimulationRandom = random;
		this.BattleSimulationArmies = new List<BattleSimulationArmy>();
		this.BattleActionController = new BattleActionController(this);
		this.WorldParameters = world.WorldParameters;

		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null && gameService.Game != null);
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		Diagnostics.Assert(this.worldPositionningService != null, "Invalid null world positionning service.");
		Diagnostics.Assert(this.pathfindingService != null, "Invalid null pathfinding service.");

		for (int index = 0; index < encounter.BattleContenders.Count; index++)
		{
			BattleContender contender = encounter.BattleContenders[index];
			if (contender.Deployment != null && contender.Deployment.BattleZone != null)
			{
				this.battleZone = contender.Deployment.BattleZone;
				break;
			}
		}

		if (this.battleZone == null)
		{
			throw new InvalidOperationException("The encounter has no battle zone: its contenders are not deployed.");
		}

		for (int index = 0; index < encounter.BattleContenders.Count; index++)
		{
			this.CreateArmy(encounter.BattleContenders[index]);
		}
	}

	/// <summary>
	/// How a blow lands.
	/// </summary>
	public enum HitType
	{
		Normal,
		Critical,
		Glancing
	}

	public BattleActionController BattleActionController { get; private set; }

	public List<BattleSimulationArmy> BattleSimulationArmies { get; private set; }

	public Random BattleSimulationRandom { get; private set; }

	public bool IsBattleStarted { get; private set; }

	public bool IsBattleEnded { get; private set; }

	/// <summary>
	/// The number of rounds played so far.
	/// </summary>
	public int RoundCount { get; private set; }

	public WorldParameters WorldParameters { get; private set; }

	public void AddGroundAction(BattleActionGround battleActionGround, WorldPosition position, List<IUnitReportInstruction> instructions)
	{
		if (battleActionGround == null)
		{
			throw new ArgumentNullException("battleActionGround");
		}

		if (!position.IsValid)
		{
			return;
		}

		List<BattleActionGround> actions;
		if (!this.groundActions.TryGetValue(position, out actions))
		{
			actions = new List<BattleActionGround>();
			this.groundActions.Add(position, actions);
		}

		actions.Add(battleActionGround);
	}

	/// <summary>
	/// The contender's army action (a spell) is played at the start of the next round.
	/// </summary>
	public void AddArmyAction(BattleContender contender, BattleArmyAction armyAction)
	{
		if (contender == null)
		{
			throw new ArgumentNullException("contender");
		}

		if (armyAction == null)
		{
			throw new ArgumentNullException("armyAction");
		}

		this.armyActions.Add(new KeyValuePair<BattleContender, BattleArmyAction>(contender, armyAction));
	}

	/// <summary>
	/// Adds the descriptor (a battle phase's modifier) to every unit of the battle.
	/// </summary>
	public void ApplyDescriptor(SimulationDescriptor simulationDescriptor)
	{
		if (simulationDescriptor == null)
		{
			throw new ArgumentNullException("simulationDescriptor");
		}

		if (!this.appliedDescriptors.Add(simulationDescriptor.Name))
		{
			return;
		}

		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			unit.AddDescriptor(simulationDescriptor, true, null);
		}
	}

	public void Dispose()
	{
		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			unit.Dispose();
		}

		this.BattleSimulationArmies.Clear();
		this.groundActions.Clear();
	}

	/// <summary>
	/// Places every unit on its deployment position (a unit without one waits off the battlefield
	/// for a reinforcement point); the report tells the clients where each unit stands.
	/// </summary>
	public RoundReport DoDeployment()
	{
		RoundReport report = new RoundReport();
		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			WorldPosition position = this.GetDeploymentPosition(unit);
			if (position.IsValid)
			{
				unit.Spawn(position);
				unit.Orientation = unit.Contender.WorldOrientation;
			}
			else
			{
				unit.SetPosition(WorldPosition.Invalid);
			}
		}

		this.ReportUnits(report);
		return report;
	}

	/// <summary>
	/// Plays a round. The round is prepared first (see DoTargetingPhase) unless manageRoundInit is
	/// false and a targeting phase prepared it already.
	/// </summary>
	public RoundReport DoRound(RoundReport report, bool manageRoundInit)
	{
		if (report == null)
		{
			report = new RoundReport();
		}

		if (manageRoundInit || !this.roundInitialized)
		{
			this.InitializeRound();
		}

		this.roundInitialized = false;
		this.PlayArmyActions(report);
		List<BattleSimulationUnit> units = this.ComputeRoundOrder();
		for (int index = 0; index < units.Count; index++)
		{
			BattleSimulationUnit unit = units[index];
			if (unit.IsDead || !unit.Position.IsValid || !unit.CanPlayBattleRound)
			{
				continue;
			}

			unit.IsComputingMainStates = true;
			this.PlayUnitTurn(unit);
			unit.IsComputingMainStates = false;
			unit.HasComputedMainStates = true;
			if (this.IsBattleFinished())
			{
				break;
			}
		}

		BattleSimulation.RoundInstructionContainer container = new BattleSimulation.RoundInstructionContainer(this);
		this.BattleActionController.OnRoundEnd(container);
		container.Flush();
		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			if (!unit.IsDead)
			{
				unit.OnRoundEnd();
			}
		}

		this.UpdateContendersDeath();
		this.ReportUnits(report);
		this.RoundCount++;
		return report;
	}

	/// <summary>
	/// The armies retreat without fighting: each unit on the battlefield of a retreating contender
	/// (of the attackers when none is flagged) reports its retreat.
	/// </summary>
	public RoundReport DoRetreat()
	{
		RoundReport report = new RoundReport();
		bool anyRetreating = this.BattleSimulationArmies.Exists((BattleSimulationArmy army) => army.Contender.IsRetreating);
		for (int armyIndex = 0; armyIndex < this.BattleSimulationArmies.Count; armyIndex++)
		{
			BattleSimulationArmy army = this.BattleSimulationArmies[armyIndex];
			bool retreating = anyRetreating ? army.Contender.IsRetreating : army.Contender.IsAttacking;
			if (!retreating)
			{
				continue;
			}

			for (int unitIndex = 0; unitIndex < army.Units.Count; unitIndex++)
			{
				BattleSimulationUnit unit = army.Units[unitIndex];
				if (!unit.IsDead)
				{
					unit.ReportInstructions.Add(new UnitActionRetreatInstruction(unit.UnitGUID));
				}
			}
		}

		this.ReportUnits(report);
		return report;
	}

	/// <summary>
	/// Prepares the round and tells the players what their units may do: the targets they can reach
	/// (directly or after moving), the tiles they can walk to and the target they would choose.
	/// </summary>
	public RoundReport DoTargetingPhase()
	{
		RoundReport report = new RoundReportTargeting();
		this.InitializeRound();
		foreach (BattleSimulationUnit unit in this.GetUnitsOnBattlefield())
		{
			List<WorldPosition> reachablePositions = new List<WorldPosition>(this.ComputeReachablePositions(unit).Keys);
			unit.ReportInstructions.Add(new UnitReachablePositionsInstruction(unit.UnitGUID, reachablePositions));
		}

		this.ReportUnits(report);
		return report;
	}

	/// <summary>
	/// Ends the battle: the effects still running are released and the contenders left without a
	/// living unit are dead.
	/// </summary>
	public void EndBattle()
	{
		if (this.IsBattleEnded)
		{
			return;
		}

		BattleSimulation.RoundInstructionContainer container = new BattleSimulation.RoundInstructionContainer(this);
		this.BattleActionController.Release(container);
		container.Flush();
		this.groundActions.Clear();
		this.UpdateContendersDeath();
		this.IsBattleEnded = true;
	}

	public ActivePeriod[] GetTargetActivePeriods(BattleSimulationTarget target)
	{
		return this.BattleActionController.GetTargetActivePeriods(target);
	}

	public BattleSimulationUnit GetUnit(GameEntityGUID unitGUID)
	{
		for (int index = 0; index < this.BattleSimulationArmies.Count; index++)
		{
			BattleSimulationUnit unit = this.BattleSimulationArmies[index].GetUnit(unitGUID);
			if (unit != null)
			{
				return unit;
			}
		}

		return null;
	}

	/// <summary>
	/// Whether the target is within the unit's battle range (at least the next tile) of where the
	/// unit stands.
	/// </summary>
	public bool IsInRange(BattleSimulationUnit unit, WorldPosition position)
	{
		return this.IsInRange(unit, unit.Position, position);
	}

	/// <summary>
	/// The battle is finished once fewer than two groups have a living unit.
	/// </summary>
	public bool IsBattleFinished()
	{
		byte firstGroup = byte.MaxValue;
		for (int index = 0; index < this.BattleSimulationArmies.Count; index++)
		{
			BattleSimulationArmy army = this.BattleSimulationArmies[index];
			if (!army.Contender.IsTakingPartInBattle || !army.HasFightingUnitAlive)
			{
				continue;
			}

			if (firstGroup == byte.MaxValue)
			{
				firstGroup = army.Group;
			}
			else if (firstGroup != army.Group)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Ends the battle for the units (their battle states, morale and altitude are reset) and gives
	/// the last report, added to the given one when there is one.
	/// </summary>
	public RoundReport ReleaseBattle(RoundReport report)
	{
		if (report == null)
		{
			report = new RoundReport();
		}

		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			unit.Release();
		}

		this.ReportUnits(report);
		return report;
	}

	/// <summary>
	/// Takes the descriptor (a battle phase's modifier) off every unit of the battle.
	/// </summary>
	public void RemoveDescriptor(StaticString descriptorName)
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor simulationDescriptor;
		if (database == null || !database.TryGetValue(descriptorName, out simulationDescriptor) || !this.appliedDescriptors.Remove(descriptorName))
		{
			return;
		}

		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			unit.RemoveDescriptor(simulationDescriptor, true, null);
		}
	}

	public void RemoveGroundAction(BattleActionGround battleActionGround, WorldPosition position, List<IUnitReportInstruction> instructions)
	{
		List<BattleActionGround> actions;
		if (this.groundActions.TryGetValue(position, out actions))
		{
			actions.Remove(battleActionGround);
			if (actions.Count == 0)
			{
				this.groundActions.Remove(position);
			}
		}
	}

	/// <summary>
	/// Places every unit on its contender's deployment as it stands when the battle starts (the
	/// players may have changed it since DoDeployment).
	/// </summary>
	public void StartBattle()
	{
		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			WorldPosition position = this.GetDeploymentPosition(unit);
			if (position.IsValid && position != unit.Position)
			{
				unit.SetPosition(position);
			}

			unit.Orientation = unit.Contender.WorldOrientation;
		}

		this.IsBattleStarted = true;
		this.IsBattleEnded = false;
	}

	/// <summary>
	/// The unit changes sides to the initiator's army (a unit taken control of); false when it is on
	/// that side already.
	/// </summary>
	public bool SwitchSides(BattleSimulationUnit unit, BattleSimulationUnit initiator, List<IUnitReportInstruction> instructions)
	{
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}

		if (initiator == null)
		{
			throw new ArgumentNullException("initiator");
		}

		BattleSimulationArmy newArmy = initiator.BattleSimulationArmy;
		BattleSimulationArmy oldArmy = unit.BattleSimulationArmy;
		if (newArmy == null || newArmy == oldArmy)
		{
			return false;
		}

		if (oldArmy != null)
		{
			oldArmy.Units.Remove(unit);
		}

		newArmy.Units.Add(unit);
		unit.BattleSimulationArmy = newArmy;
		unit.Contender = newArmy.Contender;
		unit.TargetingStrategyWanted = newArmy.ArmyBattleTargetingStrategy;
		unit.Orientation = newArmy.Contender.WorldOrientation;
		unit.ClearAvailableTargets();
		if (instructions == null)
		{
			instructions = unit.ReportInstructions;
		}

		instructions.Add(new UnitSwitchSidesInstruction(unit.UnitGUID, newArmy.ContenderGUID));
		return true;
	}

	/// <summary>
	/// Moves the unit at once: next to its target (Nearest: the free tile nearest to what it
	/// targets, or to itself without a target) or onto a free reinforcement point of its contender.
	/// </summary>
	public void TeleportUnit(BattleSimulationUnit unit, BattleEffect_Teleport.TeleportationMode mode, List<IUnitReportInstruction> instructions)
	{
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}

		WorldPosition destination = WorldPosition.Invalid;
		if (mode == BattleEffect_Teleport.TeleportationMode.Reinforcement)
		{
			destination = this.GetFreeReinforcementPoint(unit.Contender);
		}
		else
		{
			BattleSimulationTarget target = unit.GetUnitTarget();
			WorldPosition reference = (target != null && target.DynamicPosition.IsValid) ? target.DynamicPosition : unit.Position;
			int bestDistance = int.MaxValue;
			foreach (WorldPosition position in this.battleZone.GetWorldPositions())
			{
				if (!this.IsFree(position, unit))
				{
					continue;
				}

				int distance = reference.IsValid ? this.worldPositionningService.GetDistance(reference, position) : 0;
				if (distance > 0 && distance < bestDistance)
				{
					bestDistance = distance;
					destination = position;
				}
			}
		}

		if (!destination.IsValid || destination == unit.Position)
		{
			return;
		}

		UnitActionTeleportInstruction teleportInstruction = new UnitActionTeleportInstruction(unit.UnitGUID);
		teleportInstruction.Path = unit.Position.IsValid ? new WorldPosition[] { unit.Position, destination } : new WorldPosition[] { destination, destination };
		if (instructions == null)
		{
			instructions = unit.ReportInstructions;
		}

		instructions.Add(teleportInstruction);
		unit.SetPosition(destination, instructions);
	}

	private void AddBattleActions(BattleSimulationUnit battleUnit, Unit unit)
	{
		IDatabase<BattleAction> battleActionDatabase = Databases.GetDatabase<BattleAction>(false);
		if (battleActionDatabase == null)
		{
			return;
		}

		List<Cyrotor.Unity.Xml.XmlNamedReference> references = new List<Cyrotor.Unity.Xml.XmlNamedReference>();
		UnitBodyDefinition unitBodyDefinition = unit.UnitDesign.UnitBodyDefinition;
		if (unitBodyDefinition != null && unitBodyDefinition.UnitBodyBattleParameters != null && unitBodyDefinition.UnitBodyBattleParameters.BattleActionUnitReferences != null)
		{
			references.AddRange(unitBodyDefinition.UnitBodyBattleParameters.BattleActionUnitReferences);
		}

		IDatabase<UnitAbility> unitAbilityDatabase = Databases.GetDatabase<UnitAbility>(false);
		UnitAbilityReference[] abilities = unit.GetAbilities();
		for (int index = 0; unitAbilityDatabase != null && abilities != null && index < abilities.Length; index++)
		{
			UnitAbility unitAbility;
			if (!unitAbilityDatabase.TryGetValue(abilities[index].Name, out unitAbility))
			{
				continue;
			}

			if (unitAbility.BattleActionUnitReferences != null)
			{
				references.AddRange(unitAbility.BattleActionUnitReferences);
			}

			int level = abilities[index].Level;
			if (unitAbility.AbilityLevels != null && level >= 0 && level < unitAbility.AbilityLevels.Length && unitAbility.AbilityLevels[level].BattleActionUnitReferences != null)
			{
				references.AddRange(unitAbility.AbilityLevels[level].BattleActionUnitReferences);
			}
		}

		for (int index = 0; index < references.Count; index++)
		{
			BattleAction battleAction;
			if (battleActionDatabase.TryGetValue(references[index], out battleAction))
			{
				BattleActionUnit battleActionUnit = battleAction as BattleActionUnit;
				if (battleActionUnit != null && !battleUnit.BattleActions.Contains(battleActionUnit))
				{
					battleUnit.AddBattleAction(battleActionUnit, BattleEffect.BattleEffectApplicationMethod.Additive);
				}
			}
		}
	}

	/// <summary>
	/// The unit attacks the target; the target defends and, when the blow leaves it alive and it
	/// can counter a melee blow, strikes back once.
	/// </summary>
	private BattleUnitState_Attack Attack(BattleSimulationUnit attacker, BattleSimulationUnit defender)
	{
		BattleUnitState_Attack attackState = new BattleUnitState_Attack(attacker, this.NextStateID(), new BattleSimulationTarget(defender));
		attackState.IsMainState = true;
		attacker.AddUnitState(attackState);
		attacker.SetPropertyBaseValue(SimulationProperties.AttackPerRoundDone, attacker.GetPropertyValue(SimulationProperties.AttackPerRoundDone) + 1f, true);
		defender.AddAttacker(attacker);
		BattleSimulationTarget[] defenderTarget = new BattleSimulationTarget[] { new BattleSimulationTarget(defender) };
		this.TriggerBattleActions(attacker, BattleActionUnit.ActionType.Attack, defenderTarget, attackState, false);

		BattleUnitState_Defense defenseState = new BattleUnitState_Defense(defender, this.NextStateID(), attackState);
		defender.AddUnitState(defenseState);
		defender.SetPropertyBaseValue(SimulationProperties.AttackPerRoundTaken, defender.GetPropertyValue(SimulationProperties.AttackPerRoundTaken) + 1f, true);
		BattleSimulationTarget[] attackerTarget = new BattleSimulationTarget[] { new BattleSimulationTarget(attacker) };
		this.TriggerBattleActions(defender, BattleActionUnit.ActionType.Defense, attackerTarget, defenseState, false);

		attackState.HitType = this.Strike(attacker, defender, attackState.AdditiveInstructions);
		this.TriggerBattleActions(attacker, BattleActionUnit.ActionType.Hit, defenderTarget, attackState, true);
		if (defender.IsDead)
		{
			this.Kill(defender, attacker, attackState.StateID);
			this.TriggerBattleActions(attacker, BattleActionUnit.ActionType.TargetDeath, defenderTarget, attackState, true);
			return attackState;
		}

		bool melee = this.worldPositionningService.GetDistance(attacker.Position, defender.Position) <= 1;
		if (melee && defender.CanCounter() && defender.CanPlayBattleRound && this.IsInRange(defender, attacker.Position))
		{
			BattleUnitState_Attack counter = new BattleUnitState_Attack(defender, this.NextStateID(), new BattleSimulationTarget(attacker));
			counter.IsStrikeBack = true;
			defenseState.StrikeBacks.Add(new BattleUnitState_Defense.StrikeBack(attackState, counter));
			this.TriggerBattleActions(defender, BattleActionUnit.ActionType.Attack, attackerTarget, counter, false);
			counter.HitType = this.Strike(defender, attacker, counter.AdditiveInstructions);
			this.TriggerBattleActions(defender, BattleActionUnit.ActionType.Hit, attackerTarget, counter, true);
			if (attacker.IsDead)
			{
				this.Kill(attacker, defender, defenseState.StateID);
			}
		}

		return attackState;
	}

	private bool CheckPrerequisites(BattleAction battleAction, BattleSimulationUnit unit, BattleSimulationTarget[] targets)
	{
		if (battleAction.Prerequisites == null || battleAction.Prerequisites.Length == 0)
		{
			return true;
		}

		InterpreterContext interpreterContext = new InterpreterContext(unit.SimulationObject);
		if (targets != null && targets.Length > 0 && targets[0].Unit != null)
		{
			interpreterContext.Register("Target", targets[0].Unit.SimulationObject);
		}

		for (int index = 0; index < battleAction.Prerequisites.Length; index++)
		{
			Prerequisite prerequisite = battleAction.Prerequisites[index];
			if (prerequisite != null && !prerequisite.Check(interpreterContext))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The tiles of the battle zone the unit can walk to this round (within its battle movement, on
	/// tiles no living unit holds), with what reaching each costs and the tile it comes from.
	/// </summary>
	private Dictionary<WorldPosition, KeyValuePair<float, WorldPosition>> ComputeReachablePositions(BattleSimulationUnit unit)
	{
		Dictionary<WorldPosition, KeyValuePair<float, WorldPosition>> reached = new Dictionary<WorldPosition, KeyValuePair<float, WorldPosition>>();
		if (!unit.Position.IsValid)
		{
			return reached;
		}

		float movement = this.GetRemainingMovement(unit);
		reached.Add(unit.Position, new KeyValuePair<float, WorldPosition>(0f, WorldPosition.Invalid));
		List<WorldPosition> open = new List<WorldPosition>();
		open.Add(unit.Position);
		while (open.Count > 0)
		{
			int bestIndex = 0;
			for (int index = 1; index < open.Count; index++)
			{
				if (reached[open[index]].Key < reached[open[bestIndex]].Key)
				{
					bestIndex = index;
				}
			}

			WorldPosition current = open[bestIndex];
			open.RemoveAt(bestIndex);
			float currentCost = reached[current].Key;
			List<WorldPosition> neighbours = current.GetNeighbours(this.WorldParameters);
			for (int index = 0; index < neighbours.Count; index++)
			{
				WorldPosition neighbour = neighbours[index];
				if (!this.battleZone.Contains(neighbour) || !this.IsFree(neighbour, unit))
				{
					continue;
				}

				float transitionCost = this.pathfindingService.GetTransitionCost(current, neighbour, unit, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
				if (float.IsNaN(transitionCost) || float.IsInfinity(transitionCost) || transitionCost < 0f)
				{
					continue;
				}

				float cost = currentCost + transitionCost;
				if (cost > movement)
				{
					continue;
				}

				KeyValuePair<float, WorldPosition> known;
				if (!reached.TryGetValue(neighbour, out known) || cost < known.Key)
				{
					reached[neighbour] = new KeyValuePair<float, WorldPosition>(cost, current);
					if (!open.Contains(neighbour))
					{
						open.Add(neighbour);
					}
				}
			}
		}

		return reached;
	}

	/// <summary>
	/// The units on the battlefield in the order they play: highest initiative first, ties broken
	/// by a draw; each gets its rank in the round.
	/// </summary>
	private List<BattleSimulationUnit> ComputeRoundOrder()
	{
		List<BattleSimulationUnit> units = new List<BattleSimulationUnit>(this.GetUnitsOnBattlefield());
		Dictionary<BattleSimulationUnit, double> draws = new Dictionary<BattleSimulationUnit, double>();
		for (int index = 0; index < units.Count; index++)
		{
			draws[units[index]] = this.BattleSimulationRandom.NextDouble();
		}

		units.Sort(delegate(BattleSimulationUnit left, BattleSimulationUnit right)
		{
			int result = right.GetPropertyValue(SimulationProperties.BattleInitiative).CompareTo(left.GetPropertyValue(SimulationProperties.BattleInitiative));
			return (result != 0) ? result : draws[left].CompareTo(draws[right]);
		});

		for (int index = 0; index < units.Count; index++)
		{
			units[index].UnitRoundRank = index;
		}

		return units;
	}

	/// <summary>
	/// The unit's target for the round: the unit or tile its contender's targeting intention names
	/// (when the unit still lives), otherwise the enemy it reaches soonest (within range first, then
	/// the nearest by ground, then the weakest).
	/// </summary>
	private BattleSimulationTarget ChooseTarget(BattleSimulationUnit unit)
	{
		UnitTargetingIntention intention = unit.Contender.GetTargetingIntentionByUnit(unit.UnitGUID);
		if (intention != null)
		{
			if (intention.TargetingOnUnit)
			{
				BattleSimulationUnit intended = this.GetUnit(intention.TargetUnitGUID);
				if (intended != null && !intended.IsDead && intended.Position.IsValid && intended != unit)
				{
					return new BattleSimulationTarget(intended);
				}
			}
			else if (intention.TargetPosition.IsValid && this.battleZone.Contains(intention.TargetPosition))
			{
				return new BattleSimulationTarget(intention.TargetPosition);
			}
		}

		BattleSimulationUnit best = null;
		bool bestInRange = false;
		float bestDistance = float.MaxValue;
		float bestHealth = float.MaxValue;
		foreach (BattleSimulationUnit candidate in this.GetUnitsOnBattlefield())
		{
			if (candidate == unit || candidate.IsDead || unit.IsAlliedWith(candidate))
			{
				continue;
			}

			bool inRange = this.IsInRange(unit, candidate.Position);
			float distance = unit.GetDistanceByGround(candidate.Position);
			if (distance >= 2147483647f)
			{
				distance = 1000000f + this.worldPositionningService.GetDistance(unit.Position, candidate.Position);
			}

			float health = candidate.GetPropertyValue(SimulationProperties.Health);
			bool better;
			if (inRange != bestInRange)
			{
				better = inRange;
			}
			else if (distance != bestDistance)
			{
				better = distance < bestDistance;
			}
			else
			{
				better = health < bestHealth;
			}

			if (best == null || better)
			{
				best = candidate;
				bestInRange = inRange;
				bestDistance = distance;
				bestHealth = health;
			}
		}

		return (best != null) ? new BattleSimulationTarget(best) : null;
	}

	private void CreateArmy(BattleContender contender)
	{
		BattleSimulationArmy army = new BattleSimulationArmy(contender);
		this.BattleSimulationArmies.Add(army);
		if (contender.Garrison == null || !contender.IsTakingPartInBattle)
		{
			return;
		}

		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
		foreach (Unit unit in contender.Garrison.Units)
		{
			// The battle works on a copy of the unit's simulation, as the clients' encounter units do.
			SimulationObject simulationObject = unit.SimulationObject.DuplicateFlat(unit.Name);
			descriptors.Clear();
			unit.FillDescriptorListFromType(PathfindingContext.MovementCapacityDescriptorType, ref descriptors);
			for (int index = 0; index < descriptors.Count; index++)
			{
				simulationObject.AddDescriptor(descriptors[index]);
			}

			SimulationDescriptor classBattleUnit;
			if (descriptorDatabase != null && descriptorDatabase.TryGetValue("ClassBattleUnit", out classBattleUnit))
			{
				simulationObject.AddDescriptor(classBattleUnit);
			}

			simulationObject.Refresh();
			BattleSimulationUnit battleUnit = new BattleSimulationUnit(simulationObject, army, unit, this.world.Atlas, this.battleZone, contender);
			battleUnit.Orientation = contender.WorldOrientation;
			this.AddBattleActions(battleUnit, unit);
			battleUnit.UpdateBattleTargetingUnitBehaviorWeight();
			army.Units.Add(battleUnit);
		}
	}

	private WorldPosition GetDeploymentPosition(BattleSimulationUnit unit)
	{
		Deployment deployment = unit.Contender.Deployment;
		if (deployment == null || deployment.UnitDeployment == null)
		{
			return WorldPosition.Invalid;
		}

		for (int index = 0; index < deployment.UnitDeployment.Length; index++)
		{
			if (deployment.UnitDeployment[index] != null && deployment.UnitDeployment[index].UnitGUID == unit.UnitGUID)
			{
				return deployment.UnitDeployment[index].WorldPosition;
			}
		}

		return WorldPosition.Invalid;
	}

	private WorldPosition GetFreeReinforcementPoint(BattleContender contender)
	{
		if (contender.Deployment == null || contender.Deployment.ReinforcementPoints == null)
		{
			return WorldPosition.Invalid;
		}

		for (int index = 0; index < contender.Deployment.ReinforcementPoints.Length; index++)
		{
			WorldPosition position = contender.Deployment.ReinforcementPoints[index];
			if (position.IsValid && this.IsFree(position, null))
			{
				return position;
			}
		}

		return WorldPosition.Invalid;
	}

	/// <summary>
	/// The battle movement the unit has left this round.
	/// </summary>
	private float GetRemainingMovement(BattleSimulationUnit unit)
	{
		float movement = unit.GetPropertyValue(SimulationProperties.BattleMovement);
		if (movement <= 0f)
		{
			movement = unit.GetPropertyValue(SimulationProperties.BattleMaximumMovement) - unit.GetPropertyValue(SimulationProperties.SpentBattleMovement);
		}

		return Mathf.Max(0f, movement);
	}

	private IEnumerable<BattleSimulationUnit> GetUnits()
	{
		List<BattleSimulationUnit> units = new List<BattleSimulationUnit>();
		for (int index = 0; index < this.BattleSimulationArmies.Count; index++)
		{
			units.AddRange(this.BattleSimulationArmies[index].Units);
		}

		return units;
	}

	private IEnumerable<BattleSimulationUnit> GetUnitsOnBattlefield()
	{
		List<BattleSimulationUnit> units = new List<BattleSimulationUnit>();
		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			if (!unit.IsDead && unit.Position.IsValid)
			{
				units.Add(unit);
			}
		}

		return units;
	}

	/// <summary>
	/// Starts a round: reinforcements come in (the units still waiting, of the contenders in the
	/// order of their reinforcement ranking, then in their garrison's order, each on a free
	/// reinforcement point of its contender), the units start their round (states, counters and
	/// movement reset), the actions and effects running count down, the ground actions act on who
	/// stands on them, and every unit learns its available targets and picks its target.
	/// </summary>
	private void InitializeRound()
	{
		BattleSimulation.RoundInstructionContainer container = new BattleSimulation.RoundInstructionContainer(this);
		foreach (BattleSimulationArmy army in this.BattleSimulationArmies.OrderBy((BattleSimulationArmy match) => match.Contender.ReinforcementRanking).ToArray<BattleSimulationArmy>())
		{
			foreach (BattleSimulationUnit unit in army.Units)
			{
				if (!this.IsBattleStarted || unit.IsDead || unit.Position.IsValid)
				{
					continue;
				}

				WorldPosition reinforcementPoint = this.GetFreeReinforcementPoint(army.Contender);
				if (reinforcementPoint.IsValid)
				{
					unit.Spawn(reinforcementPoint);
					unit.Orientation = army.Contender.WorldOrientation;
				}
			}
		}

		foreach (BattleSimulationUnit unit in this.GetUnits())
		{
			if (unit.IsDead || !unit.Position.IsValid)
			{
				unit.ClearUnitStates();
				continue;
			}

			unit.OnRoundBegin();
		}

		this.BattleActionController.OnRoundStart(container);
		foreach (BattleSimulationUnit unit in this.GetUnitsOnBattlefield())
		{
			List<BattleActionGround> actions = new List<BattleActionGround>(unit.BattleActionsGround);
			List<BattleActionGround> tileActions;
			if (this.groundActions.TryGetValue(unit.Position, out tileActions))
			{
				actions.AddRange(tileActions);
			}

			for (int index = 0; index < actions.Count; index++)
			{
				this.ExecuteBattleAction(actions[index], unit, new BattleSimulationTarget[] { new BattleSimulationTarget(unit) }, container);
			}
		}

		container.Flush();
		foreach (BattleSimulationUnit unit in this.GetUnitsOnBattlefield())
		{
			unit.ClearAvailableTargets();
			Dictionary<WorldPosition, KeyValuePair<float, WorldPosition>> reachable = null;
			foreach (BattleSimulationUnit other in this.GetUnitsOnBattlefield())
			{
				if (other == unit)
				{
					continue;
				}

				if (this.IsInRange(unit, other.Position))
				{
					unit.AddAvailableTarget(other, UnitAvailableTarget.TargetAccessibilityType.Direct);
					continue;
				}

				if (reachable == null)
				{
					reachable = this.ComputeReachablePositions(unit);
				}

				foreach (WorldPosition position in reachable.Keys)
				{
					if (this.IsInRange(unit, position, other.Position))
					{
						unit.AddAvailableTarget(other, UnitAvailableTarget.TargetAccessibilityType.AfterMoving);
						break;
					}
				}
			}

			BattleSimulationTarget target = this.ChooseTarget(unit);
			if (target != null)
			{
				unit.SetTarget(target);
				target.AddTargeter(unit);
			}
		}

		this.roundInitialized = true;
	}

	/// <summary>
	/// Plays the army actions given since the last round: each one's battle actions are cast by the
	/// contender's first unit on the battlefield (the action's reference unit) on what stands on the
	/// action's tile, and the contender's report tells the action; an action of a contender with no
	/// unit on the battlefield is lost.
	/// </summary>
	private void PlayArmyActions(RoundReport report)
	{
		BattleSimulation.RoundInstructionContainer container = new BattleSimulation.RoundInstructionContainer(this);
		foreach (KeyValuePair<BattleContender, BattleArmyAction> armyAction in this.armyActions)
		{
			BattleSimulationArmy army = this.BattleSimulationArmies.Find((BattleSimulationArmy match) => match.Contender == armyAction.Key);
			BattleSimulationUnit referenceUnit = (army != null) ? army.Units.Find((BattleSimulationUnit unit) => !unit.IsDead && unit.Position.IsValid) : null;
			if (referenceUnit == null)
			{
				continue;
			}

			int actionID = this.nextContenderActionID++;
			report.ReportInstruction(armyAction.Key.GUID, armyAction.Value.BuildContenderActionInstruction(armyAction.Key.GUID, actionID, referenceUnit.UnitGUID));
			BattleSimulationUnit standing = this.GetUnitAt(armyAction.Value.TargetPosition);
			BattleSimulationTarget[] targets = new BattleSimulationTarget[] { (standing != null) ? new BattleSimulationTarget(standing) : new BattleSimulationTarget(armyAction.Value.TargetPosition) };
			foreach (BattleAction battleAction in armyAction.Value.BattleActions)
			{
				this.ExecuteBattleAction(battleAction, referenceUnit, targets, container);
			}
		}

		this.armyActions.Clear();
		container.Flush();
	}

	/// <summary>
	/// Casts each group of effects of the action that its draw lets through, on the targets its
	/// filter keeps (the tiles of its area for an area group).
	/// </summary>
	private void ExecuteBattleAction(BattleAction battleAction, BattleSimulationUnit unit, BattleSimulationTarget[] targets, IInstructionContainer container)
	{
		if (battleAction.BattleEffects == null)
		{
			return;
		}

		for (int index = 0; index < battleAction.BattleEffects.Length; index++)
		{
			BattleEffects battleEffects = battleAction.BattleEffects[index];
			if (battleEffects == null || this.BattleSimulationRandom.NextDouble() >= battleEffects.GetProbability(unit))
			{
				continue;
			}

			List<BattleSimulationTarget> available = new List<BattleSimulationTarget>();
			BattleEffectsArea battleEffectsArea = battleEffects as BattleEffectsArea;
			if (battleEffectsArea != null)
			{
				WorldPosition center = (targets.Length > 0) ? targets[0].DynamicPosition : unit.Position;
				IPathfindingArea area = battleEffectsArea.GetArea(center, unit.Orientation, unit, this.WorldParameters, this.battleZone, unit);
				if (area != null)
				{
					foreach (WorldPosition position in area.GetWorldPositions(this.WorldParameters))
					{
						BattleSimulationUnit standing = this.GetUnitAt(position);
						available.Add((standing != null) ? new BattleSimulationTarget(standing) : new BattleSimulationTarget(position));
					}
				}
			}
			else if ((battleEffects.TargetsFilter & BattleEffects.TargetFlags.Initiator) != 0)
			{
				available.Add(new BattleSimulationTarget(unit));
			}

			BattleSimulationTarget[] filtered = BattleEffects.FilterTargets(available, battleEffects.TargetsFilter, unit, (battleEffectsArea != null) ? null : targets);
			if (filtered.Length > 0)
			{
				this.BattleActionController.ExecuteBattleAction(battleAction, battleEffects, unit, unit, filtered, container);
			}
		}
	}

	private BattleSimulationUnit GetUnitAt(WorldPosition position)
	{
		foreach (BattleSimulationUnit unit in this.GetUnitsOnBattlefield())
		{
			if (unit.Position == position)
			{
				return unit;
			}
		}

		return null;
	}

	private bool IsFree(WorldPosition position, BattleSimulationUnit except)
	{
		BattleSimulationUnit standing = this.GetUnitAt(position);
		return standing == null || standing == except;
	}

	private bool IsInRange(BattleSimulationUnit unit, WorldPosition from, WorldPosition position)
	{
		if (!from.IsValid || !position.IsValid)
		{
			return false;
		}

		int range = Mathf.Max(1, Mathf.RoundToInt(unit.GetPropertyValue(SimulationProperties.BattleRange)));
		int distance = this.worldPositionningService.GetDistance(from, position);
		return distance >= 1 && distance <= range;
	}

	/// <summary>
	/// The unit dies: its death plays once the killing state ends, its death actions are cast and
	/// the effects that can be canceled on it are interrupted.
	/// </summary>
	private void Kill(BattleSimulationUnit unit, BattleSimulationUnit killer, int killingStateID)
	{
		BattleUnitState_Death deathState = new BattleUnitState_Death(unit, this.NextStateID(), killer, killingStateID);
		unit.AddUnitState(deathState);
		BattleSimulationTarget[] killerTarget = (killer != null) ? new BattleSimulationTarget[] { new BattleSimulationTarget(killer) } : new BattleSimulationTarget[0];
		this.TriggerBattleActions(unit, BattleActionUnit.ActionType.Death, killerTarget, deathState, false);
		BattleUnitState.StateBattleAction interruptions = new BattleUnitState.StateBattleAction(null, true);
		this.BattleActionController.OnUnitDeath(unit, interruptions);
		if (interruptions.ReportInstructions.Count > 0)
		{
			deathState.UnitStateBattleActions.Add(interruptions);
		}

		unit.HasPerformedDeath = true;
	}

	private int NextStateID()
	{
		return this.nextStateID++;
	}

	/// <summary>
	/// The unit's turn: it strikes its target when within range; otherwise it walks towards it and
	/// strikes if it got within range; without a target, or when it cannot move, it waits.
	/// </summary>
	private void PlayUnitTurn(BattleSimulationUnit unit)
	{
		BattleSimulationTarget target = this.ChooseTarget(unit);
		if (target != null && (unit.Target == null || !unit.Target.Equals(target)))
		{
			unit.SetTarget(target);
		}

		bool acted = false;
		if (target != null && target.DynamicPosition.IsValid)
		{
			WorldPosition goal = target.DynamicPosition;
			bool attacks = target.Unit != null && !unit.IsAlliedWith(target.Unit);
			if (!(attacks && this.IsInRange(unit, goal)))
			{
				acted |= this.Walk(unit, goal, attacks);
			}

			if (attacks && !target.Unit.IsDead && this.IsInRange(unit, goal) && unit.CanPerformNewAttack())
			{
				this.Attack(unit, target.Unit);
				acted = true;
			}
		}

		if (!acted)
		{
			BattleUnitState_Wait waitState = new BattleUnitState_Wait(unit, this.NextStateID());
			waitState.IsMainState = true;
			unit.AddUnitState(waitState);
			this.TriggerBattleActions(unit, BattleActionUnit.ActionType.Wait, new BattleSimulationTarget[0], waitState, false);
		}
	}

	/// <summary>
	/// Puts every unit's report (its instructions, its states' instructions and its critical
	/// instructions) into the round report, and clears them.
	/// </summary>
	private void ReportUnits(RoundReport report)
	{
		List<BattleSimulationUnit> units = new List<BattleSimulationUnit>(this.GetUnits());
		units.Sort((BattleSimulationUnit left, BattleSimulationUnit right) => left.UnitRoundRank.CompareTo(right.UnitRoundRank));
		for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
		{
			BattleSimulationUnit unit = units[unitIndex];
			report.AddUnitReport(unit);
			for (int index = 0; index < unit.ReportInstructions.Count; index++)
			{
				report.DoReportInstruction(unit, unit.ReportInstructions[index], false);
			}

			for (int stateIndex = 0; stateIndex < unit.UnitStates.Count; stateIndex++)
			{
				IBattleUnitState state = unit.UnitStates[stateIndex];
				IUnitReportInstruction[] instructions = state.ReportUnitState();
				for (int index = 0; index < instructions.Length; index++)
				{
					if (state.IsCriticalState)
					{
						report.ReportCriticalInstruction(unit, instructions[index], state);
					}

					report.ReportInstruction(unit, instructions[index], state);
				}
			}

			for (int index = 0; index < unit.CriticalInstructions.Count; index++)
			{
				report.ReportCriticalInstruction(unit, unit.CriticalInstructions[index]);
			}

			unit.ReportInstructions.Clear();
			unit.CriticalInstructions.Clear();
		}
	}

	/// <summary>
	/// The attacker's blow on the defender: the kind of hit is drawn (critical, normal, glancing),
	/// the damage lowered by the defender's armor is taken off its health. The blow is reported in
	/// the attacker's instructions as the hit of its attack on the defender (an effect that begins,
	/// realized on the hit, holding the defender's change of health), as the world's battle plays a
	/// blow: the defender takes it once the attacker's attack ends.
	/// </summary>
	private BattleSimulation.HitType Strike(BattleSimulationUnit attacker, BattleSimulationUnit defender, List<IUnitReportInstruction> instructions)
	{
		BattleSimulation.HitType hitType = BattleSimulation.DrawHitType(attacker.GetPropertyValue(SimulationProperties.Attack), defender.GetPropertyValue(SimulationProperties.Defense), this.BattleSimulationRandom.NextDouble());
		float damage = BattleSimulation.ComputeDamage(attacker.GetPropertyValue(SimulationProperties.Damage), defender.GetPropertyValue(SimulationProperties.Armor), hitType);
		float health = defender.GetPropertyValue(SimulationProperties.Health);
		BattleEffectUpdateInstruction hit = new BattleEffectUpdateInstruction(attacker.UnitGUID);
		hit.BattleEffectName = StaticString.Empty;
		hit.BattleActionName = StaticString.Empty;
		hit.UnitAbilityLevel = -1;
		hit.TargetGUID = defender.UnitGUID;
		hit.TargetWorldPosition = defender.Position;
		hit.BattleEffectState = BattleEffect.State.InProgress;
		hit.IsBeginning = true;
		hit.RealizationApplicationMethod = BattleEffect.BattleEffectRealizationApplicationMethod.OnHit;
		hit.RealizationApplicationData = string.Empty;
		hit.Critical = hitType == BattleSimulation.HitType.Critical;
		defender.SetPropertyBaseValue(SimulationProperties.Health, Mathf.Max(0f, health - damage), false, hit.ReportInstructions);
		instructions.Add(hit);
		return hitType;
	}

	/// <summary>
	/// The damage of a blow: the attacker's damage (times 1.5 on a critical hit, times 0.5 on a
	/// glancing one) less the defender's armor, never below zero.
	/// </summary>
	public static float ComputeDamage(float damage, float armor, BattleSimulation.HitType hitType)
	{
		float factor = 1f;
		if (hitType == BattleSimulation.HitType.Critical)
		{
			factor = BattleSimulation.CriticalDamageFactor;
		}
		else if (hitType == BattleSimulation.HitType.Glancing)
		{
			factor = BattleSimulation.GlancingDamageFactor;
		}

		return Mathf.Max(0f, damage * factor - Mathf.Max(0f, armor));
	}

	/// <summary>
	/// Draws the kind of a blow from a number in [0, 1): the attacker's share of attack and defense
	/// (one half when both are zero) gives the chance of a critical hit (0.3 x share) and of a
	/// glancing one (0.3 x the defender's share); the rest are normal hits.
	/// </summary>
	public static BattleSimulation.HitType DrawHitType(float attack, float defense, double draw)
	{
		attack = Mathf.Max(0f, attack);
		defense = Mathf.Max(0f, defense);
		float share = (attack + defense > 0f) ? (attack / (attack + defense)) : 0.5f;
		double criticalChance = BattleSimulation.HitTypeChanceScale * share;
		double glancingChance = BattleSimulation.HitTypeChanceScale * (1f - share);
		if (draw < criticalChance)
		{
			return BattleSimulation.HitType.Critical;
		}

		if (draw < criticalChance + glancingChance)
		{
			return BattleSimulation.HitType.Glancing;
		}

		return BattleSimulation.HitType.Normal;
	}

	/// <summary>
	/// Casts the unit's battle actions of the given type (those of the override list when it has
	/// some) whose prerequisites pass, in the order of their priority, and records them in the
	/// state.
	/// </summary>
	private void TriggerBattleActions(BattleSimulationUnit unit, BattleActionUnit.ActionType actionType, BattleSimulationTarget[] targets, BattleUnitState state, bool post)
	{
		List<BattleActionUnit> actions = new List<BattleActionUnit>((unit.BattleActionsOverride.Count > 0) ? unit.BattleActionsOverride : unit.BattleActions);
		actions.Sort((BattleActionUnit left, BattleActionUnit right) => right.Priority.CompareTo(left.Priority));
		float shiftingForm = unit.GetPropertyValue("ShiftingForm");
		for (int index = 0; index < actions.Count; index++)
		{
			BattleActionUnit battleAction = actions[index];
			if ((battleAction.Type & actionType) == 0)
			{
				continue;
			}

			if ((unit.IsDead && !battleAction.CanBeAppliedByDeadUnit) || (battleAction.ShiftingForm >= 0 && battleAction.ShiftingForm != shiftingForm))
			{
				continue;
			}

			if (!this.CheckPrerequisites(battleAction, unit, targets))
			{
				continue;
			}

			BattleUnitState.StateBattleAction stateBattleAction = new BattleUnitState.StateBattleAction(battleAction, post);
			this.ExecuteBattleAction(battleAction, unit, targets, stateBattleAction);
			state.UnitStateBattleActions.Add(stateBattleAction);
		}
	}

	private void UpdateContendersDeath()
	{
		for (int index = 0; index < this.BattleSimulationArmies.Count; index++)
		{
			BattleSimulationArmy army = this.BattleSimulationArmies[index];
			army.Contender.IsDead = !army.HasFightingUnitAlive;
		}
	}

	/// <summary>
	/// Walks the unit as close to the goal as its movement lets it (within range of it when it
	/// attacks, onto it otherwise); false when it cannot get closer.
	/// </summary>
	private bool Walk(BattleSimulationUnit unit, WorldPosition goal, bool attacks)
	{
		Dictionary<WorldPosition, KeyValuePair<float, WorldPosition>> reachable = this.ComputeReachablePositions(unit);
		WorldPosition best = unit.Position;
		int bestDistance = this.worldPositionningService.GetDistance(unit.Position, goal);
		bool bestInRange = attacks && this.IsInRange(unit, unit.Position, goal);
		float bestCost = 0f;
		foreach (KeyValuePair<WorldPosition, KeyValuePair<float, WorldPosition>> entry in reachable)
		{
			bool inRange = attacks && this.IsInRange(unit, entry.Key, goal);
			int distance = this.worldPositionningService.GetDistance(entry.Key, goal);
			float cost = entry.Value.Key;
			bool better;
			if (inRange != bestInRange)
			{
				better = inRange;
			}
			else if (inRange)
			{
				better = cost < bestCost;
			}
			else
			{
				better = distance < bestDistance || (distance == bestDistance && cost < bestCost);
			}

			if (better)
			{
				best = entry.Key;
				bestDistance = distance;
				bestInRange = inRange;
				bestCost = cost;
			}
		}

		if (best == unit.Position)
		{
			return false;
		}

		List<WorldPosition> path = new List<WorldPosition>();
		for (WorldPosition step = best; step.IsValid; step = reachable[step].Value)
		{
			path.Insert(0, step);
		}

		WorldOrientation orientation = this.worldPositionningService.GetOrientation(path[path.Count - 2], path[path.Count - 1]);
		BattleUnitState_Move moveState = new BattleUnitState_Move(unit, this.NextStateID(), path.ToArray(), orientation);
		moveState.IsMainState = true;
		unit.AddUnitState(moveState);
		this.TriggerBattleActions(unit, BattleActionUnit.ActionType.Move, new BattleSimulationTarget[] { new BattleSimulationTarget(best) }, moveState, false);
		unit.SetPropertyBaseValue(SimulationProperties.SpentBattleMovement, unit.GetPropertyValue(SimulationProperties.SpentBattleMovement) + bestCost, true);
		unit.SetPosition(best, moveState.AdditivePostInstructions);
		unit.Orientation = orientation;
		unit.RefreshPathfindingContextMovementPoints();
		unit.Spread();
		return true;
	}

	/// <summary>
	/// Sends what the actions and effects report outside of any state (at the start or end of a
	/// round) to the units they are about, into their own instructions.
	/// </summary>
	private class RoundInstructionContainer : IInstructionContainer
	{
		private readonly BattleSimulation simulation;

		public RoundInstructionContainer(BattleSimulation simulation)
		{
			this.simulation = simulation;
			this.ReportInstructions = new List<IUnitReportInstruction>();
		}

		public List<IUnitReportInstruction> ReportInstructions { get; private set; }

		public void Flush()
		{
			for (int index = 0; index < this.ReportInstructions.Count; index++)
			{
				IUnitReportInstruction instruction = this.ReportInstructions[index];
				BattleSimulationUnit unit = this.simulation.GetUnit(instruction.UnitGUID);
				if (unit != null)
				{
					unit.ReportInstructions.Add(instruction);
				}
			}

			this.ReportInstructions.Clear();
		}

		public void ReportInstruction(IUnitReportInstruction instruction)
		{
			if (instruction != null)
			{
				this.ReportInstructions.Add(instruction);
			}
		}
	}
}
