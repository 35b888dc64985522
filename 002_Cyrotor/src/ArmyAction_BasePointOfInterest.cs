/*
 * Collects the points of interest an army can interact with, either on the tiles next to it or on
 * its own tile, optionally filtered by the "Type" entry of each point's definition.
 * ListNearbyPointsOfInterestOfType refills the shared PointsOfInterest list that derived actions
 * read afterwards, so it has to run before they iterate it. Both lookups find a tile's point by
 * scanning the points of that tile's region for a matching position, and they skip points whose
 * interaction is blocked. Quest step changes for the army's own empire also count as relevant
 * events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public abstract class ArmyAction_BasePointOfInterest : ArmyAction
{
	public ArmyAction_BasePointOfInterest()
	{
		this.PointsOfInterest = new List<PointOfInterest>();
	}

	/// <summary>
	/// Reused between calls and cleared at the start of each listing; it holds the result of the
	/// last ListNearbyPointsOfInterestOfType call.
	/// </summary>
	protected List<PointOfInterest> PointsOfInterest { get; set; }

	public int ListNearbyPointsOfInterestOfType(Army army, string type = null)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}

		// Cleared before the service checks, so a missing game leaves an empty list as well as
		// returning 0.
		this.PointsOfInterest.Clear();

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			return 0;
		}

		Game game = gameService.Game as Game;
		if (game == null)
		{
			return 0;
		}

		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Cyrotor.Diagnostics.Assert(worldPositionningService != null);

		// For each neighbouring position, the region owning it is searched for a point located
		// exactly there.
		List<WorldPosition> neighbours = army.WorldPosition.GetNeighbours(game.World.WorldParameters);
		for (int i = 0; i < neighbours.Count; i++)
		{
			Region region = worldPositionningService.GetRegion(neighbours[i]);
			for (int j = 0; j < region.PointOfInterests.Length; j++)
			{
				PointOfInterest pointOfInterest = region.PointOfInterests[j];
				if (pointOfInterest.WorldPosition == neighbours[i])
				{
					// Without a pathfinding service the passability check is skipped and a
					// matching point is accepted. The flags make the check ignore armies, foreign
					// districts, diplomacy, fog of war, points of interest and sieges, so none of
					// those make the step impassable.
					if (pathfindingService != null)
					{
						bool isTransitionPassable = pathfindingService.IsTransitionPassable(army.WorldPosition, pointOfInterest.WorldPosition, army, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges, null);
						if (!isTransitionPassable)
						{
							continue;
						}
					}

					// A blocked interaction ends the search on this tile without adding the point.
					if (pointOfInterest.GetPropertyValue(SimulationProperties.IsInteractionBlocked) > float.Epsilon)
					{
						break;
					}

					// A null or empty type accepts the point; otherwise the definition's "Type"
					// value must match exactly, for example "Village".
					if (string.IsNullOrEmpty(type))
					{
						this.PointsOfInterest.Add(pointOfInterest);
					}
					else
					{
						string pointOfInterestType;
						if (pointOfInterest.PointOfInterestDefinition.TryGetValue("Type", out pointOfInterestType) && pointOfInterestType == type)
						{
							this.PointsOfInterest.Add(pointOfInterest);
						}
					}
					break; // We found the pointOfInterest on this particular WorldPosition
				}
			}
		}

		return this.PointsOfInterest.Count;
	}

	/// <summary>
	/// Uses the same matching as the nearby listing, but for the army's own tile and without a
	/// passability check, and it returns the point directly instead of filling PointsOfInterest. It
	/// returns null when there is no game, no point on the tile, a blocked interaction or a
	/// different type.
	/// </summary>
	public PointOfInterest GetLocalPointsOfInterestOfType(Army army, string type = null)
	{
		if (army == null)
		{
			throw new ArgumentNullException("army");
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			return null;
		}
		Game game = gameService.Game as Game;
		if (game == null)
		{
			return null;
		}
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		Cyrotor.Diagnostics.Assert(worldPositionningService != null);
		Region region = worldPositionningService.GetRegion(army.WorldPosition);
		for (int i = 0; i < region.PointOfInterests.Length; i++)
		{
			PointOfInterest pointOfInterest = region.PointOfInterests[i];
			if (pointOfInterest.WorldPosition == army.WorldPosition)
			{
				if (pointOfInterest.GetPropertyValue(SimulationProperties.IsInteractionBlocked) > float.Epsilon)
				{
					break;
				}

				if (string.IsNullOrEmpty(type))
				{
					return pointOfInterest;
				}
				string pointOfInterestType;
				if (pointOfInterest.PointOfInterestDefinition.TryGetValue("Type", out pointOfInterestType) && pointOfInterestType == type)
				{
					return pointOfInterest;
				}
				break; // We found the pointOfInterest on this particular WorldPosition
			}
		}
		return null;
	}

	public override bool IsConcernedByEvent(Cyrotor.Unity.Event.Event gameEvent, Army army)
	{
		if (army == null || army.Empire == null)
		{
			return false;
		}

		// Quest step changes for the army's own empire count as relevant; any other event falls
		// back to the base rules.
		EventQuestStepChanged eventQuestStepChanged = gameEvent as EventQuestStepChanged;
		if (eventQuestStepChanged != null && eventQuestStepChanged.Empire.Index == army.Empire.Index)
		{
			return true;
		}

		return base.IsConcernedByEvent(gameEvent, army);
	}
}
