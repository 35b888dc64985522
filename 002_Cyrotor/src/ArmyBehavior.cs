using System;
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The behaviour an army with a task runs: a behaviour tree its subclass builds, and the nodes every
/// tree shares (waiting, movement left, paths and the orders that follow them).
/// </summary>
public abstract class ArmyBehavior : BehaviorTree<ArmyWithTask>
{
	protected IGameService gameService;

	protected IWorldPositionningService worldPositionService;

	protected IEndTurnService endTurnService;

	/// <summary>
	/// Gets the services the nodes use (the game, its world positions, the turn), then builds the
	/// tree; the task that creates the behaviour calls it once.
	/// </summary>
	public override void Initialize()
	{
		this.gameService = Services.GetService<IGameService>();
		this.endTurnService = Services.GetService<IEndTurnService>();
		if (this.gameService != null && this.gameService.Game != null)
		{
			this.worldPositionService = this.gameService.Game.Services.GetService<IWorldPositionningService>();
		}
		base.Initialize();
	}

	/// <summary>
	/// The army still has movement points this turn.
	/// </summary>
	public bool HasMovementLeft(ArmyWithTask army)
	{
		return army != null && army.Garrison != null && army.Garrison.GetPropertyValue(SimulationProperties.Movement) > 0f;
	}

	/// <summary>
	/// Ends the run and puts the army to sleep until its layer wakes it next turn.
	/// </summary>
	public BehaviorNodeReturnCode WaitForNextTurn(ArmyWithTask army)
	{
		if (army != null)
		{
			army.BehaviorState = ArmyWithTask.ArmyBehaviorState.Sleep;
		}
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// Asks to be run again on the next tick.
	/// </summary>
	public BehaviorNodeReturnCode WaitForNextTick(ArmyWithTask army)
	{
		return BehaviorNodeReturnCode.Running;
	}

	/// <summary>
	/// A step that may be skipped: it always succeeds.
	/// </summary>
	public BehaviorNodeReturnCode Optional(ArmyWithTask army)
	{
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// The order that moves the army along the path to its end; null when there is no path to
	/// follow or the army already stands at its end.
	/// </summary>
	public Order FollowPath(ArmyWithTask army, WorldPath path)
	{
		if (army == null || army.Garrison == null || path == null || !path.IsValid)
		{
			return null;
		}
		if (path.Destination == army.Garrison.WorldPosition)
		{
			return null;
		}
		return new OrderGoTo(army.Garrison.Empire.Index, army.Garrison.GUID, path.Destination);
	}

	/// <summary>
	/// A path from where the army stands to the destination: the current path when it still leads
	/// there from the army's position, else a new one; null when the destination can't be reached.
	/// </summary>
	public WorldPath ComputePathToPosition(ArmyWithTask army, WorldPosition destination, WorldPath currentPath)
	{
		if (army == null || !destination.IsValid)
		{
			return null;
		}
		IPathfindingContextProvider provider = army.Garrison as IPathfindingContextProvider;
		if (provider == null)
		{
			return null;
		}
		float movementRatio = army.Garrison.GetPropertyValue(SimulationProperties.MovementRatio);
		if (currentPath != null && currentPath.IsValid && currentPath.Destination == destination && Array.IndexOf(currentPath.WorldPositions, army.Garrison.WorldPosition) >= 0)
		{
			currentPath.Rebuild(army.Garrison.WorldPosition, provider, movementRatio, int.MaxValue, PathfindingFlags.None, false);
			return currentPath;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return null;
		}
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		if (pathfindingService == null)
		{
			return null;
		}
		PathfindingResult pathfindingResult = pathfindingService.FindPath(provider, army.Garrison.WorldPosition, destination, PathfindingManager.RequestMode.Default, null, PathfindingFlags.None, null);
		if (pathfindingResult == null)
		{
			return null;
		}
		WorldPath worldPath = new WorldPath();
		worldPath.Build(pathfindingResult, movementRatio, int.MaxValue, false);
		return worldPath.IsValid ? worldPath : null;
	}

	/// <summary>
	/// The main target stands next to the army (or on its tile): it can be attacked now.
	/// </summary>
	public bool IsCloseEnoughToAttackMain(ArmyWithTask army)
	{
		if (army == null || army.Garrison == null || army.MainAttackableTarget == null || this.worldPositionService == null)
		{
			return false;
		}
		return this.worldPositionService.GetDistance(army.Garrison.WorldPosition, army.MainAttackableTarget.WorldPosition) <= 1;
	}

	/// <summary>
	/// Computes (or keeps) the army's path to its main target; fails when there is no target or
	/// no path to it.
	/// </summary>
	public BehaviorNodeReturnCode ComputePathToMain(ArmyWithTask army)
	{
		if (army == null || army.MainAttackableTarget == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		army.PathToMainTarget = this.ComputePathToPosition(army, army.MainAttackableTarget.WorldPosition, army.PathToMainTarget);
		if (army.PathToMainTarget == null)
		{
			return BehaviorNodeReturnCode.Failure;
		}
		return BehaviorNodeReturnCode.Success;
	}

	/// <summary>
	/// The order that attacks the main target from where the army stands; null without a target.
	/// </summary>
	public Order Attack(ArmyWithTask army)
	{
		if (army == null || army.Garrison == null || army.Garrison.Empire == null || army.MainAttackableTarget == null)
		{
			return null;
		}
		return new OrderAttack(army.Garrison.Empire.Index, army.Garrison.GUID, army.MainAttackableTarget.GUID);
	}

	/// <summary>
	/// The order that moves the army along its path to the main target and attacks it on arrival;
	/// null without a target, a path or movement left.
	/// </summary>
	public Order MoveMain(ArmyWithTask army)
	{
		if (!this.HasMovementLeft(army) || army.MainAttackableTarget == null || army.PathToMainTarget == null || !army.PathToMainTarget.IsValid)
		{
			return null;
		}
		return new OrderGoToAndAttack(army.Garrison.Empire.Index, army.Garrison.GUID, army.MainAttackableTarget.GUID, army.PathToMainTarget);
	}
}
