/*
 * Teleports a land army onto a visible tile within its teleportation range, after which the action
 * waits its cooldown. CanExecute checks the army only and takes no target: the tile comes later
 * through the world cursor and Execute. CanTeleportTo judges one tile, and Execute runs it again
 * before posting an OrderTeleportArmy that carries the action name, its cost in action points and
 * its cooldown duration. GetTeleportationRange supplies the range to both checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

[ArmyActionWorldCursor(typeof(ArmyActionTeleportInRangeWorldCursor))]
public class ArmyAction_TeleportInRange : ArmyActionWithCooldown, IArmyActionWithMovementEffect
{
	public static readonly StaticString NotEnoughRange = "ArmyActionNotEnoughRange";

	[XmlElement]
	public bool ZeroMovement { get; set; }

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (army.IsNaval)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileSystemError);
			return false;
		}
		if (army.Empire == null)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// A range below 1 includes the -1 GetTeleportationRange returns when a unit lacks the
		// property.
		float teleportationRange = GetTeleportationRange(army);
		if (teleportationRange < 1f)
		{
			failureFlags.Add(NotEnoughRange);
			return false;
		}
		// Any parameter refuses the action, since the tile is chosen afterwards.
		if (parameters != null && parameters.Length > 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		if (!CheckCooldownPrerequisites(army))
		{
			failureFlags.Add(ArmyActionWithCooldown.NoCanDoWhileCooldownInProgress);
			return false;
		}
		if (army.IsInEncounter)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileLockedInBattle);
			return false;
		}
		if (!CheckActionPointsPrerequisites(army))
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileNotEnoughActionPointsLeft);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Gathers the game's services and the army's pathfinding context, then defers to the full
	/// overload; no game means false.
	/// </summary>
	public bool CanTeleportTo(Army army, WorldPosition worldPosition)
	{
		if (army == null)
		{
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
			IVisibilityService visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			PathfindingContext pathfindingContext = army.GenerateContext();
			return CanTeleportTo(army, worldPosition, pathfindingService, pathfindingContext, visibilityService, worldPositionningService);
		}
		return false;
	}

	/// <summary>
	/// A null visibility service refuses every tile; a null positioning service skips the distance
	/// rules; a null pathfinding context skips the spawn, passability and stop rules.
	/// </summary>
	public bool CanTeleportTo(Army army, WorldPosition worldPosition, IPathfindingService pathfindingService, PathfindingContext pathfindingContext, IVisibilityService visibilityService, IWorldPositionningService worldPositionningService)
	{
		if (army == null)
		{
			return false;
		}
		if (army.IsLocked || army.IsInEncounter || !army.IsAbleToMove)
		{
			return false;
		}
		if (!worldPosition.IsValid)
		{
			return false;
		}
		bool isVisible = false;
		if (visibilityService != null)
		{
			isVisible = visibilityService.IsWorldPositionVisibleFor(worldPosition, army.Empire);
		}
		if (!isVisible)
		{
			return false;
		}
		if (worldPositionningService != null)
		{
			int distance = worldPositionningService.GetDistance(worldPosition, army.WorldPosition);
			// The army's own tile and its neighbours are refused: teleporting needs a distance of
			// at least 2.
			if (distance <= 1)
			{
				return false;
			}
			float teleportationRange = GetTeleportationRange(army);
			// The range is floored, so with a range of 3.7, tiles at distance 2 or 3 pass and
			// distance 4 fails.
			if (distance > (int)Math.Floor(teleportationRange))
			{
				return false;
			}
		}
		if (pathfindingContext != null)
		{
			// The tile must serve as an army spawn location for the army's movement capacities,
			// and the army must be able to pass and to stop on it.
			bool isValidSpawnLocation = DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(worldPosition, pathfindingContext.MovementCapacities);
			if (!isValidSpawnLocation)
			{
				return false;
			}
			if (pathfindingService != null)
			{
				bool isPassable = pathfindingService.IsTilePassable(worldPosition, army);
				if (!isPassable)
				{
					return false;
				}
				bool isStopable = pathfindingService.IsTileStopable(worldPosition, army);
				if (!isStopable)
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
		// The target must be a WorldPosition in the first parameter.
		if (parameters.Length <= 0 || !(parameters[0] is WorldPosition))
		{
			return;
		}
		WorldPosition worldPosition = (WorldPosition)parameters[0];
		if (CanTeleportTo(army, worldPosition))
		{
			OrderTeleportArmy orderTeleportArmy = new OrderTeleportArmy(army.Empire.Index, army.GUID, worldPosition);
			orderTeleportArmy.ArmyActionName = Name;
			orderTeleportArmy.NumberOfActionPointsToSpend = GetCostInActionPoints();
			orderTeleportArmy.ArmyActionCooldownDuration = ComputeCooldownDuration(army);
			Cyrotor.Diagnostics.Assert(playerController != null);
			playerController.PostOrder(orderTeleportArmy, out ticket, ticketRaisedEventHandler);
		}
	}

	/// <summary>
	/// The army's own property wins when set, capped at 66. Otherwise the range is the smallest of
	/// its units' values, capped at 66: units at 5 and 3 give 3. A unit without the property gives
	/// -1, and an army with no units and no property gives 66.
	/// </summary>
	public float GetTeleportationRange(Army army)
	{
		float teleportationRange = 66f;
		SimulationProperty property = army.SimulationObject.GetProperty(SimulationProperties.TeleportationRange);
		if (property == null)
		{
			foreach (Unit unit in army.Units)
			{
				property = unit.SimulationObject.GetProperty(SimulationProperties.TeleportationRange);
				if (property == null)
				{
					return -1f;
				}
				teleportationRange = Math.Min(teleportationRange, property.Value);
			}
			return teleportationRange;
		}
		teleportationRange = Math.Min(teleportationRange, property.Value);
		return teleportationRange;
	}
}
