/*
 * Service contract for pathfinding on the world. Readiness is reported by an event and a flag.
 * Searches find a path from a start to a goal, find a location accepted by a stop predicate, or
 * fill a list of valid locations. Queries give tile costs, movement capacities, maximum movement
 * points and transition costs, and tell whether a tile or transition can be passed or stopped on.
 * Most queries come in two overloads: one takes a context provider and an optional world context,
 * the other takes a movement capacity directly.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;

public interface IPathfindingService : IService
{
  event EventHandler<EventArgs> PathfindingServiceReady;

  bool IsReady { get; }

  /// <summary>
  /// Unlike FindPath there is no goal; the stop predicate decides which position ends the search.
  /// </summary>
  PathfindingResult FindLocation(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, PathfindingAStar.StopPredicate stopPredicate, PathfindingWorldContext searchArea = null, PathfindingFlags flags = PathfindingFlags.None);

  PathfindingResult FindPath(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, WorldPosition goal, PathfindingManager.RequestMode requestMode = PathfindingManager.RequestMode.Default, PathfindingWorldContext worldContext = null, PathfindingFlags flags = PathfindingFlags.None, PathfindingAStar.StopPredicate stopPredicate = null);

  /// <summary>
  /// validPositions is passed by ref, so an implementation may replace the list as well as fill it.
  /// </summary>
  void FillWithValidLocation(IPathfindingContextProvider pathfindingContextProvider, WorldPosition start, PathfindingAStar.StopPredicate stopPredicate, ref List<WorldPosition> validPositions, PathfindingWorldContext pathfindingWorldContext = null, PathfindingFlags flags = PathfindingFlags.None);

  /// <summary>
  /// The cost depends on the tile, a movement capacity and a reference major empire, so the same
  /// tile can cost differently for different empires.
  /// </summary>
  float GetTileCost(WorldPosition position, PathfindingMovementCapacity movementCapacity, MajorEmpire referenceEmpire);

  PathfindingMovementCapacity GetTileMovementCapacity(WorldPosition position, PathfindingFlags flags = PathfindingFlags.None);

  float GetMaximumMovementPoints(WorldPosition position, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None);

  /// <summary>
  /// The provider overload also accepts an optional world context; the capacity overload below
  /// takes none.
  /// </summary>
  float GetTransitionCost(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null);

  float GetTransitionCost(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None);

  bool IsTransitionPassable(WorldPosition start, WorldPosition goal, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null);

  bool IsTransitionPassable(WorldPosition start, WorldPosition goal, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None);

  bool IsTilePassable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null);

  bool IsTilePassable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None);

  bool IsTileStopable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null);

  bool IsTileStopable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None);

  /// <summary>
  /// Combines both tile checks in one call, in the same two overloads as the single checks above.
  /// </summary>
  bool IsTileStopableAndPassable(WorldPosition tilePosition, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None, PathfindingWorldContext worldContext = null);

  bool IsTileStopableAndPassable(WorldPosition tilePosition, PathfindingMovementCapacity movementCapacity, PathfindingFlags flags = PathfindingFlags.None);
}
