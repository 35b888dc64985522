/*
 * Decides whether an army's hero can be split off onto an adjacent tile. CanExecute first requires
 * no parameters, a hero with at least one standard unit, nonzero hero movement, and approval from
 * DepartmentOfEducation.CanAssignHero. It then scans the six neighbouring tiles through the
 * world-positioning and pathfinding services. It returns true at the first reachable neighbour
 * that is one of these: a non-exploitation district of a city with no hero, a friendly
 * non-solitary army with no hero, or an empty stoppable non-city tile. Execute sets the ticket to
 * null and does nothing else.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

[TransferUnitWorldPlacementCursor]
public class ArmyAction_DetachLeader : ArmyAction
{
	public ArmyAction_DetachLeader()
	{
	}

	public override bool CanExecute(Army army, ref List<StaticString> failureFlags, params object[] parameters)
	{
		if (!base.CanExecute(army, ref failureFlags, parameters))
		{
			return false;
		}
		if (parameters.Length != 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// The hero must leave standard units behind, so an army with no hero, or one holding only
		// its hero, fails.
		if (army.Hero == null || army.StandardUnits.Count <= 0)
		{
			failureFlags.Add(ArmyAction.NoCanDoWhileHidden);
			return false;
		}
		// Only movement of exactly zero blocks the action; any positive value passes.
		if (army.Hero.GetPropertyValue(SimulationProperties.Movement) == 0f)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NotEnoughMovementToTransfer);
			return false;
		}
		bool canAssignHero = DepartmentOfEducation.CanAssignHero(army.Hero);
		if (!canAssignHero)
		{
			failureFlags.Add(ArmyAction_ToggleInfiltration.NoCanDoWhileHeroLocked);
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		bool neighbourCityHasHero = false;
		bool neighbourArmyHasHero = false;
		// The loop walks the six hex orientations by casting 0 to 5 to WorldOrientation, one tile
		// away each time.
		for (int i = 0; i < 6; i++)
		{
			bool isCityTile = false;
			WorldPosition neighbourTile = worldPositionningService.GetNeighbourTile(army.WorldPosition, (WorldOrientation)i, 1);
			// A neighbour is skipped unless the tile is passable, the step into it is passable,
			// and the tile is stoppable when armies are ignored.
			if (!pathfindingService.IsTilePassable(neighbourTile, army, PathfindingFlags.None, null) || !pathfindingService.IsTransitionPassable(army.WorldPosition, neighbourTile, army, PathfindingFlags.None, null) || !pathfindingService.IsTileStopable(neighbourTile, army, PathfindingFlags.IgnoreArmies, null))
			{
				continue;
			}
			Region region = worldPositionningService.GetRegion(neighbourTile);
			int districtIndex = 0;
			if (region.City != null)
			{
				// Only non-exploitation districts count as city tiles. A match on a city without a
				// hero returns true at once.
				while (districtIndex < region.City.Districts.Count)
				{
					if (region.City.Districts[districtIndex].Type != DistrictType.Exploitation && neighbourTile == region.City.Districts[districtIndex].WorldPosition)
					{
						if (region.City.Hero == null)
						{
							return true;
						}
						neighbourCityHasHero = true;
						isCityTile = true;
						break;
					}
					districtIndex++;
				}
			}
			// neighbourCityHasHero stays set for the rest of the scan once any neighbour turns out
			// to be a hero-held city tile.
			if (neighbourCityHasHero)
			{
				failureFlags.Add(ArmyAction_TransferUnits.NotEnoughSlotsInNeighbouringGarrisonForTransfer);
			}
			// A friendly army can take the hero only if it has no hero and is not solitary.
			// Otherwise it just records a reason.
			Army armyAtPosition = worldPositionningService.GetArmyAtPosition(neighbourTile);
			if (armyAtPosition != null && armyAtPosition.Empire == army.Empire)
			{
				if (armyAtPosition.Hero == null && !armyAtPosition.IsSolitary)
				{
					return true;
				}
				neighbourArmyHasHero = true;
			}
			else if (!isCityTile && armyAtPosition == null && pathfindingService.IsTileStopable(neighbourTile, army, PathfindingFlags.None, null))
			{
				return true;
			}
		}
		// This point is reached only when no neighbour qualified. The army reason is added once,
		// after the scan.
		if (neighbourArmyHasHero)
		{
			failureFlags.Add(ArmyAction_TransferUnits.NotEnoughSlotsInNeighbouringArmyForTransfer);
		}
		return false;
	}

	public override void Execute(Army army, PlayerController playerController, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler, params object[] parameters)
	{
		ticket = null;
	}
}
