using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The server's side of a battle: its contenders (group 0 attacks), the order that created it,
/// the battle controller that simulates the rounds, and the states it goes through from its setup
/// on (setup, deployment, countdown, battle, report, terminate). The server updates it each frame
/// of the turn; its player controller posts the orders that tell the clients what happened.
/// </summary>
public class BattleEncounter
{
	/// <summary>
	/// Whether the defender keeps the position it is given at deployment.
	/// </summary>
	protected bool forceDefenderPosition;

	private readonly FiniteStateMachine finiteStateMachine = new FiniteStateMachine();

	public BattleEncounter(GameEntityGUID encounterGuid)
	{
		this.EncounterGUID = encounterGuid;
		this.BattleContenders = new List<BattleContender>();
		this.ExternalArmies = new List<GameEntityGUID>();
		this.finiteStateMachine.RegisterInitialState(new BattleEncounterState_Setup_WaitForContendersAcknowledge(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Deployment(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Deployment_WaitingForContenders(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Countdown(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Battle(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Report(this));
		this.finiteStateMachine.RegisterState(new BattleEncounterState_Terminate(this));
		this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType);
	}

	public List<BattleContender> BattleContenders { get; private set; }

	public BattleController BattleController { get; private set; }

	public GameEntityGUID EncounterGUID { get; private set; }

	/// <summary>
	/// How the encounter is played, from its contenders' choices: manually if one of them takes
	/// part manually, else watched if one of them watches, else simulated.
	/// </summary>
	public EncounterOptionChoice EncounterMode
	{
		get
		{
			if (this.BattleContenders.Exists((BattleContender contender) => contender.ContenderEncounterOptionChoice == EncounterOptionChoice.Manual))
			{
				return EncounterOptionChoice.Manual;
			}

			return this.BattleContenders.Exists((BattleContender contender) => contender.ContenderEncounterOptionChoice == EncounterOptionChoice.Spectator) ? EncounterOptionChoice.Spectator : EncounterOptionChoice.Simulated;
		}
	}

	/// <summary>
	/// The armies around the battle that it locks while it lasts.
	/// </summary>
	public List<GameEntityGUID> ExternalArmies { get; private set; }

	public GameEntityGUID GUID
	{
		get
		{
			return this.EncounterGUID;
		}
	}

	public bool IsBattleFinished { get; set; }

	public OrderCreateEncounter OrderCreateEncounter { get; set; }

	public PlayerController PlayerController { get; set; }

	/// <summary>
	/// Whether a contender retreats (it chose to when getting ready for deployment): the battle is
	/// then not fought.
	/// </summary>
	public bool Retreat
	{
		get
		{
			return this.BattleContenders.Exists((BattleContender contender) => contender.IsRetreating);
		}
	}

	/// <summary>
	/// The name of the targeting strategy flagged as the default one; empty when there is none.
	/// </summary>
	public static StaticString GetDefaultStrategy()
	{
		IDatabase<BattleTargetingStrategy> database = Databases.GetDatabase<BattleTargetingStrategy>(false);
		if (database != null)
		{
			foreach (BattleTargetingStrategy battleTargetingStrategy in database.GetValues())
			{
				if (battleTargetingStrategy.IsDefaultStrategy)
				{
					return battleTargetingStrategy.Name;
				}
			}
		}

		return StaticString.Empty;
	}

	/// <summary>
	/// Builds the controller of the battle from the first battle sequence of the database, seeded
	/// by the encounter, so that every computer simulates the same battle.
	/// </summary>
	public void CreateBattleController()
	{
		this.ReleaseBattleController();
		IDatabase<BattleSequence> database = Databases.GetDatabase<BattleSequence>(false);
		BattleSequence[] battleSequences = (database != null) ? database.GetValues() : null;
		if (battleSequences == null || battleSequences.Length == 0)
		{
			throw new InvalidOperationException("There is no battle sequence.");
		}

		ulong guid = (ulong)this.EncounterGUID;
		this.BattleController = new BattleController(this, battleSequences[0], (int)(guid ^ (guid >> 32)));
	}

	/// <summary>
	/// The contender's place on the battlefield. Its deployment area faces the first contender of
	/// another group: a front row through the contender's tile, DeploymentAreaWidth tiles to each
	/// side of it, and DeploymentAreaDepth rows behind (registry Gameplay/Battle/, 2 and 1 by
	/// default), less the tiles its units can't stop on. Its units stand on the tiles of the front
	/// row, from the contender's tile outward (0, 1, -1, 2, -2 tiles aside), then on those of the rows
	/// behind, in the order of the garrison; those left over wait for a reinforcement point: the last
	/// tiles of that order, as many as the garrison's ReinforcementPointCount (at least one).
	/// </summary>
	public Deployment ComputeDeployment(BattleContender battleContender)
	{
		if (battleContender == null)
		{
			throw new ArgumentNullException("battleContender");
		}

		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		WorldParameters worldParameters = worldPositionningService.World.WorldParameters;
		WorldPosition center = battleContender.WorldPosition;
		BattleContender enemy = this.BattleContenders.Find((BattleContender contender) => contender.Group != battleContender.Group && contender.IsMainContender) ?? this.BattleContenders.Find((BattleContender contender) => contender.Group != battleContender.Group);
		WorldOrientation forward = (enemy != null) ? worldPositionningService.GetOrientation(center, enemy.WorldPosition) : battleContender.WorldOrientation;
		if (forward == WorldOrientation.Undefined)
		{
			forward = WorldOrientation.East;
		}

		Deployment deployment = new Deployment();
		deployment.DeploymentArea = new DeploymentArea(center, forward, worldParameters);
		int width = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/Battle/DeploymentAreaWidth", 2);
		int depth = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>("Gameplay/Battle/DeploymentAreaDepth", 1);
		deployment.DeploymentArea.Initialize(width, depth);
		Unit firstUnit = battleContender.Garrison.Units.FirstOrDefault<Unit>();
		if (firstUnit != null)
		{
			PathfindingMovementCapacity movementCapacities = firstUnit.GenerateContext().MovementCapacities;
			foreach (WorldPosition worldPosition in deployment.DeploymentArea.GetWorldPositions())
			{
				if (!pathfindingService.IsTileStopable(worldPosition, movementCapacities, PathfindingFlags.IgnoreArmies))
				{
					deployment.DeploymentArea.RemoveWorldPosition(worldPosition);
				}
			}
		}

		deployment.BattleZone = new BattleZone_Deployment(deployment, worldParameters);
		List<WorldPosition> tiles = new List<WorldPosition>();
		for (int column = 0; column >= -depth; column--)
		{
			for (int row = 0; row <= 2 * width; row++)
			{
				WorldPosition tile = deployment.DeploymentArea.RelativePositionToWorldPosition(new WorldPosition(((row % 2) == 0) ? -row / 2 : (row + 1) / 2, column));
				if (deployment.DeploymentArea.Contains(tile) && !tiles.Contains(tile))
				{
					tiles.Add(tile);
				}
			}
		}

		List<UnitDeployment> unitDeployments = new List<UnitDeployment>();
		foreach (Unit unit in battleContender.Garrison.Units)
		{
			if (unitDeployments.Count < tiles.Count)
			{
				unitDeployments.Add(new UnitDeployment(unit.GUID, tiles[unitDeployments.Count]));
			}
		}

		deployment.UnitDeployment = unitDeployments.ToArray();
		int reinforcementPointCount = Math.Min(tiles.Count, Math.Max(1, (int)Math.Round(battleContender.GetNumberOfReinforcementPoints())));
		deployment.ReinforcementPoints = tiles.Skip(tiles.Count - reinforcementPointCount).Reverse().ToArray();
		return deployment;
	}

	/// <summary>
	/// A contender's units may be moved between the start of the deployment and the moment it is
	/// ready for the battle; the defender of a city keeps the position it is given.
	/// </summary>
	public bool CanChangeDeployment(BattleContender battleContender)
	{
		if (this.BattleController == null || this.BattleController.IsBattleRunning || battleContender.Deployment == null || (this.forceDefenderPosition && !battleContender.IsAttacking))
		{
			return false;
		}

		return battleContender.ContenderState != ContenderState.ReadyForBattle && battleContender.ContenderState != ContenderState.ReadyForBattle_DeploymentFinished;
	}

	public BattleContender GetBattleContender(GameEntityGUID guid)
	{
		return this.BattleContenders.Find((BattleContender contender) => contender.GUID == guid);
	}

	/// <summary>
	/// The first contender of another group, alive, with a unit that has the ability.
	/// </summary>
	public BattleContender GetEnemyContenderWithAbilityFromContender(BattleContender battleContender, StaticString unitAbility)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			BattleContender enemy = this.BattleContenders[index];
			if (enemy.Group == battleContender.Group || enemy.IsDead || enemy.Garrison == null)
			{
				continue;
			}

			foreach (Unit unit in enemy.Garrison.Units)
			{
				if (unit.CheckUnitAbility(unitAbility, -1))
				{
					return enemy;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Whether the city takes part in the battle on the side of the group.
	/// </summary>
	public bool IsCityFromGroup(City city, byte group)
	{
		if (city == null)
		{
			return false;
		}

		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			if (this.BattleContenders[index].Group == group && this.BattleContenders[index].GUID == city.GUID)
			{
				return true;
			}
		}

		return false;
	}

	public virtual bool IsGarrisonInEncounter(GameEntityGUID guid)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			if (this.BattleContenders[index].GUID == guid)
			{
				return true;
			}
		}

		return false;
	}

	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}

	public void ReleaseBattleController()
	{
		if (this.BattleController != null)
		{
			this.BattleController.Dispose();
			this.BattleController = null;
		}
	}

	public void SetContendersState(ContenderState contenderState)
	{
		for (int index = 0; index < this.BattleContenders.Count; index++)
		{
			this.BattleContenders[index].ContenderState = contenderState;
		}
	}

	public void Update()
	{
		this.finiteStateMachine.Update();
		if (this.BattleController != null)
		{
			this.BattleController.Update();
		}
	}
}
