using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Moves the units selected in an army one tile: into a neighbouring city or army of the empire
/// that has room for them, or onto a free neighbouring tile as a new army. The tile is picked with
/// the transfer cursor, which posts the order; AllowedTransferTarget narrows what it may pick.
/// </summary>
[TransferUnitWorldPlacementCursor]
public class ArmyAction_TransferUnits : ArmyAction, IArmyActionWithUnitSelection
{
	public static readonly StaticString NoUnitSelectedForTransfer = "ArmyActionNoUnitSelectedForTransfer";

	public static readonly StaticString NotEnoughMovementToTransfer = "ArmyActionNotEnoughMovementToTransfer";

	public static readonly StaticString NotEnoughSlotsInNeighbouringGarrisonForTransfer = "ArmyActionNotEnoughSlotsInNeighbouringGarrisonForTransfer";

	public static readonly StaticString NotEnoughSlotsInNeighbouringArmyForTransfer = "ArmyActionNotEnoughSlotsInNeighbouringArmyForTransfer";

	public ArmyAction_TransferUnits()
	{
		this.AllowedTransferTarget = AllowedTransferTargetType.All;
	}

	/// <summary>
	/// What the units may be moved into: cities only, armies and free tiles only, or all three.
	/// </summary>
	public enum AllowedTransferTargetType
	{
		All,
		City,
		Army
	}

	[XmlElement]
	public AllowedTransferTargetType AllowedTransferTarget { get; set; }

	/// <summary>
	/// Needs at least one selected unit, every selected unit with movement left, and a neighbouring
	/// tile that takes them all: a city (its centre) or a non-solitary army of the empire with room
	/// for their slots, or a free tile where they can stop, as long as a unit stays behind. When no
	/// tile takes them, the full neighbouring cities or armies are given as the reason.
	/// </summary>
	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		List<Unit> units = ArmyAction_TransferUnits.GetUnits(parameters);
		if (units.Count == 0)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NoUnitSelectedForTransfer);
			return false;
		}
		int slotCount = 0;
		for (int index = 0; index < units.Count; index++)
		{
			if (units[index].GetPropertyValue(SimulationProperties.Movement) <= 0f)
			{
				failureFlags.Add(ArmyAction_TransferUnits.NotEnoughMovementToTransfer);
				return false;
			}
			slotCount += (int)units[index].GetPropertyValue(SimulationProperties.UnitSlotCount);
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		if (worldPositionningService == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		bool allowCity = this.AllowedTransferTarget != AllowedTransferTargetType.Army;
		bool allowArmy = this.AllowedTransferTarget != AllowedTransferTargetType.City;
		bool allowTerrain = this.AllowedTransferTarget != AllowedTransferTargetType.City;
		bool fullCity = false;
		bool fullArmy = false;
		for (int orientation = 0; orientation < 6; orientation++)
		{
			WorldPosition neighbourTile = worldPositionningService.GetNeighbourTile(army.WorldPosition, (WorldOrientation)orientation, 1);
			if (!neighbourTile.IsValid)
			{
				continue;
			}
			if (pathfindingService != null && (!pathfindingService.IsTilePassable(neighbourTile, army, PathfindingFlags.None, null) || !pathfindingService.IsTransitionPassable(army.WorldPosition, neighbourTile, army, PathfindingFlags.None, null)))
			{
				continue;
			}
			District district = worldPositionningService.GetDistrict(neighbourTile);
			if (allowCity && district != null && district.Type == DistrictType.Center && district.City != null && district.City.Empire == army.Empire)
			{
				if (slotCount + district.City.CurrentUnitSlot <= district.City.MaximumUnitSlot)
				{
					return true;
				}
				fullCity = true;
				continue;
			}
			Army neighbourArmy = worldPositionningService.GetArmyAtPosition(neighbourTile);
			if (neighbourArmy != null)
			{
				if (allowArmy && neighbourArmy.Empire == army.Empire && !neighbourArmy.IsSolitary && !neighbourArmy.HasCatspaw)
				{
					if (slotCount + neighbourArmy.CurrentUnitSlot <= neighbourArmy.MaximumUnitSlot)
					{
						return true;
					}
					fullArmy = true;
				}
				continue;
			}
			if (allowTerrain && units.Count < army.StandardUnits.Count && (pathfindingService == null || pathfindingService.IsTileStopable(neighbourTile, army, PathfindingFlags.None, null)))
			{
				return true;
			}
		}
		if (fullCity)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NotEnoughSlotsInNeighbouringGarrisonForTransfer);
		}
		if (fullArmy)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NotEnoughSlotsInNeighbouringArmyForTransfer);
		}
		return false;
	}

	/// <summary>
	/// Without a world cursor, the selected units go straight into the city or army given among
	/// the parameters (a district stands for its city); with none given, nothing is posted, the
	/// transfer cursor being the one that picks a tile.
	/// </summary>
	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		if (army == null || playerController == null || parameters == null)
		{
			return;
		}
		IGarrison destination = null;
		for (int index = 0; index < parameters.Length && destination == null; index++)
		{
			if (parameters[index] is District && (parameters[index] as District).City != null)
			{
				destination = (parameters[index] as District).City;
			}
			else if (parameters[index] is City || parameters[index] is Army)
			{
				destination = parameters[index] as IGarrison;
			}
		}
		List<Unit> units = ArmyAction_TransferUnits.GetUnits(parameters);
		if (destination == null || destination == army || destination.Empire != army.Empire || units.Count == 0)
		{
			return;
		}
		GameEntityGUID[] unitGuids = new GameEntityGUID[units.Count];
		for (int index = 0; index < units.Count; index++)
		{
			unitGuids[index] = units[index].GUID;
		}
		OrderTransferUnits order = new OrderTransferUnits(army.Empire.Index, army.GUID, destination.GUID, unitGuids, false);
		playerController.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	/// <summary>
	/// The units among the parameters, given one by one or as collections, each once.
	/// </summary>
	private static List<Unit> GetUnits(object[] parameters)
	{
		List<Unit> units = new List<Unit>();
		if (parameters == null)
		{
			return units;
		}
		for (int index = 0; index < parameters.Length; index++)
		{
			if (parameters[index] is Unit)
			{
				if (!units.Contains(parameters[index] as Unit))
				{
					units.Add(parameters[index] as Unit);
				}
			}
			else if (parameters[index] is IEnumerable<Unit>)
			{
				foreach (Unit unit in parameters[index] as IEnumerable<Unit>)
				{
					if (unit != null && !units.Contains(unit))
					{
						units.Add(unit);
					}
				}
			}
		}
		return units;
	}
}
