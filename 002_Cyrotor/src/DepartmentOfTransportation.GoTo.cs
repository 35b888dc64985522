using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The department of transportation's processors of the orders that move an army: the go-to (the
/// server finds the path, split into the turns' moves; each client gives the army the instruction
/// to walk it), the move of each leg (the server prices it for each unit; each client moves the
/// army and spends its units' movement), and the go-to taken up again from where the army stands.
/// </summary>
[OrderProcessor(typeof(OrderGoTo), "GoTo")]
[OrderProcessor(typeof(OrderMoveTo), "MoveTo")]
[OrderProcessor(typeof(OrderContinueGoToInstruction), "ContinueGoToInstruction")]
[OrderProcessor(typeof(OrderResetGoToInstruction), "ResetGoToInstruction")]
[OrderProcessor(typeof(OrderCancelMove), "CancelMove")]
public partial class DepartmentOfTransportation
{
	private const PathfindingFlags MoveCostFlags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreFogOfWar;

	private IPathfindingService PathfindingService
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			return (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IPathfindingService>() : null;
		}
	}

	/// <summary>
	/// An army of the empire, not in a battle, with a path to the destination: the order carries
	/// the path, split at the end of each turn's move.
	/// </summary>
	private bool GoToPreprocessor(OrderGoTo order)
	{
		Army army = this.GetArmyFreeToMove(order.GameEntityGUID);
		return army != null && this.FindWorldPath(army, order.Destination, order.Flags, order.WorldPath);
	}

	/// <summary>
	/// The army gets its instruction to walk the path and shows it; its first leg starts at once.
	/// </summary>
	private IEnumerator GoToProcessor(OrderGoTo order)
	{
		return this.GoToProcessor(order, (Army army) => new ArmyGoToInstruction(army.GUID));
	}

	/// <summary>
	/// The army gets the instruction made for it (which does at the end what the order names),
	/// walks the path and shows it.
	/// </summary>
	private IEnumerator GoToProcessor(OrderGoTo order, Func<Army, ArmyGoToInstruction> newInstruction)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.GameEntityGUID) : null;
		if (army == null)
		{
			yield break;
		}
		this.AddGoToInstruction(newInstruction(army), order.WorldPath);
		army.SetWorldPathWithEstimatedTimeOfArrival(order.WorldPath, global::Game.Time + (order.WorldPath.ShortestLength - 1) * ArmyGoToInstruction.SecondsPerTile);
		this.UpdateGoToInstructions(global::Game.Time);
	}

	/// <summary>
	/// An army of the empire, not in a battle, standing where the leg starts, whose every step is
	/// passable and whose end it may stop on: the order carries what the leg costs each unit, as
	/// a share of its movement.
	/// </summary>
	private bool MoveToPreprocessor(OrderMoveTo order)
	{
		Army army = this.GetArmyFreeToMove(order.GameEntityGUID);
		IPathfindingService pathfindingService = this.PathfindingService;
		if (army == null || pathfindingService == null)
		{
			return false;
		}
		if (army.WorldPosition != order.From)
		{
			Diagnostics.LogError("Order preprocessing failed because the army does not stand where the move starts.");
			return false;
		}
		List<WorldPosition> steps = new List<WorldPosition>();
		steps.Add(order.From);
		if (order.IntermediatesPositions != null)
		{
			steps.AddRange(order.IntermediatesPositions);
		}
		steps.Add(order.To);
		for (int index = 1; index < steps.Count; index++)
		{
			if (!pathfindingService.IsTransitionPassable(steps[index - 1], steps[index], army, PathfindingFlags.IgnoreFogOfWar, null))
			{
				Diagnostics.LogError("Order preprocessing failed because the way from {0} to {1} is barred.", steps[index - 1], steps[index]);
				return false;
			}
		}
		if (!pathfindingService.IsTileStopable(order.To, army, PathfindingFlags.IgnoreFogOfWar, null))
		{
			Diagnostics.LogError("Order preprocessing failed because the army can't stop on {0}.", order.To);
			return false;
		}
		List<Unit> units = new List<Unit>(army.Units);
		order.MovementCostRatioPerUnit = new float[units.Count];
		for (int unitIndex = 0; unitIndex < units.Count; unitIndex++)
		{
			float costRatio = 0f;
			for (int index = 1; index < steps.Count; index++)
			{
				float cost = pathfindingService.GetTransitionCost(steps[index - 1], steps[index], units[unitIndex], DepartmentOfTransportation.MoveCostFlags, null);
				float maximumMovement = pathfindingService.GetMaximumMovementPoints(steps[index], units[unitIndex], DepartmentOfTransportation.MoveCostFlags);
				costRatio += (maximumMovement > 0f) ? (cost / maximumMovement) : float.PositiveInfinity;
			}
			order.MovementCostRatioPerUnit[unitIndex] = costRatio;
		}
		return true;
	}

	/// <summary>
	/// Each unit spends its share of movement and the army goes to the leg's end, arriving at the
	/// leg's time; at the end of its path the army has no path left.
	/// </summary>
	private IEnumerator MoveToProcessor(OrderMoveTo order)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.GameEntityGUID) : null;
		if (army == null)
		{
			yield break;
		}
		List<Unit> units = new List<Unit>(army.Units);
		for (int index = 0; order.MovementCostRatioPerUnit != null && index < units.Count && index < order.MovementCostRatioPerUnit.Length; index++)
		{
			float costRatio = order.MovementCostRatioPerUnit[index];
			float movementRatio = units[index].GetPropertyValue(SimulationProperties.MovementRatio);
			units[index].SetPropertyBaseValue(SimulationProperties.MovementRatio, float.IsPositiveInfinity(costRatio) ? 0f : (movementRatio - costRatio));
		}
		army.Refresh(false);
		if (army.WorldPath != null && army.WorldPath.Destination == order.To)
		{
			army.SetWorldPathWithEstimatedTimeOfArrival(null, order.EstimatedTimeOfArrival);
		}
		army.SetWorldPositionWithEstimatedTimeOfArrival(order.To, order.EstimatedTimeOfArrival);
	}

	/// <summary>
	/// The army's journey goes on from where it stands: the order carries the path found anew to
	/// its destination.
	/// </summary>
	private bool ContinueGoToInstructionPreprocessor(OrderContinueGoToInstruction order)
	{
		WorldPath worldPath = this.FindPendingWorldPath(order.GameEntityGUID);
		if (worldPath == null)
		{
			return false;
		}
		order.WorldPath = worldPath;
		order.EstimatedTimeOfArrival = global::Game.Time + (worldPath.ShortestLength - 1) * ArmyGoToInstruction.SecondsPerTile;
		return true;
	}

	private IEnumerator ContinueGoToInstructionProcessor(OrderContinueGoToInstruction order)
	{
		this.ResetPendingGoToInstruction(order.GameEntityGUID, order.WorldPath, order.EstimatedTimeOfArrival);
		yield break;
	}

	/// <summary>
	/// The army's journey starts again from where it stands, on the path found anew to its
	/// destination.
	/// </summary>
	private bool ResetGoToInstructionPreprocessor(OrderResetGoToInstruction order)
	{
		order.WorldPath = this.FindPendingWorldPath(order.GameEntityGUID);
		return order.WorldPath != null;
	}

	private IEnumerator ResetGoToInstructionProcessor(OrderResetGoToInstruction order)
	{
		this.ResetPendingGoToInstruction(order.GameEntityGUID, order.WorldPath, global::Game.Time + (order.WorldPath.ShortestLength - 1) * ArmyGoToInstruction.SecondsPerTile);
		yield break;
	}

	/// <summary>
	/// An army of the empire on its way may stop.
	/// </summary>
	private bool CancelMovePreprocessor(OrderCancelMove order)
	{
		if (!this.armiesWithPendingGoToInstructions.Exists((ArmyGoToInstruction match) => match.ArmyGUID == order.GameEntityGUID))
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not on its way.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The army's journey ends where it stands, and it shows no path any more.
	/// </summary>
	private IEnumerator CancelMoveProcessor(OrderCancelMove order)
	{
		this.RemoveGoToInstruction(order.GameEntityGUID, false);
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(order.GameEntityGUID) : null;
		if (army != null)
		{
			army.SetWorldPathWithEstimatedTimeOfArrival(null, global::Game.Time);
		}
		yield break;
	}

	/// <summary>
	/// The empire's army, if it is not in a battle.
	/// </summary>
	private Army GetArmyFreeToMove(GameEntityGUID armyGuid)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		Army army = (departmentOfDefense != null) ? departmentOfDefense.GetArmy(armyGuid) : null;
		if (army == null || army.IsInEncounter)
		{
			Diagnostics.LogError("Order preprocessing failed because the army is not one of the empire's or is locked in a battle.");
			return null;
		}
		return army;
	}

	/// <summary>
	/// Fills the path from the army to the destination, split at the end of each turn's move as
	/// the army's movement allows; false when there is none.
	/// </summary>
	private bool FindWorldPath(Army army, WorldPosition destination, PathfindingFlags flags, WorldPath worldPath)
	{
		IPathfindingService pathfindingService = this.PathfindingService;
		PathfindingResult pathfindingResult = (pathfindingService != null) ? pathfindingService.FindPath(army, army.WorldPosition, destination, PathfindingManager.RequestMode.Default, null, flags, null) : null;
		if (pathfindingResult != null)
		{
			worldPath.Build(pathfindingResult, army.GetPropertyValue(SimulationProperties.MovementRatio), int.MaxValue, false);
		}
		if (pathfindingResult == null || !worldPath.IsValid)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has no path to {0}.", destination);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The path from the army, free to move, to the destination of its journey; null when it has
	/// no journey or no path.
	/// </summary>
	private WorldPath FindPendingWorldPath(GameEntityGUID armyGuid)
	{
		Army army = this.GetArmyFreeToMove(armyGuid);
		ArmyGoToInstruction instruction = this.armiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == armyGuid);
		if (army == null || instruction == null || instruction.WorldPath == null)
		{
			Diagnostics.LogError("Order preprocessing failed because the army has no journey to go on with.");
			return null;
		}
		WorldPath worldPath = new WorldPath();
		return this.FindWorldPath(army, instruction.WorldPath.Destination, PathfindingFlags.IgnoreArmies, worldPath) ? worldPath : null;
	}

	/// <summary>
	/// Sets the army's journey on the path (keeping what its instruction does at the end) and
	/// starts its next leg.
	/// </summary>
	private void ResetPendingGoToInstruction(GameEntityGUID armyGuid, WorldPath worldPath, double estimatedTimeOfArrival)
	{
		ArmyGoToInstruction instruction = this.armiesWithPendingGoToInstructions.Find((ArmyGoToInstruction match) => match.ArmyGUID == armyGuid);
		if (instruction == null || instruction.Army == null || worldPath == null)
		{
			return;
		}
		this.AddGoToInstruction(instruction, worldPath);
		instruction.Army.SetWorldPathWithEstimatedTimeOfArrival(worldPath, estimatedTimeOfArrival);
		this.UpdateGoToInstructions(global::Game.Time);
	}
}
