/*
 * Searches a hex-tile world for routes and reachable tiles for a moving unit, with costs counted
 * in fractions of a turn's movement points. Load builds one Node per tile, which every search
 * reuses, and labels ground-connected regions; it has to run before FindPath, FindLocation,
 * FillWithValidLocation or a region query. Each search stamps the nodes it touches with a fresh
 * request id, so values left by earlier searches are cleared only when a node is reached again.
 * Nodes are expanded through a binary heap ordered by Score, and IPathfindingService supplies
 * transition costs, movement maxima and whether a unit may stop on a tile. FindPath adds a
 * distance heuristic, while the other two searches run without one and stop on, or collect, tiles
 * chosen by a caller predicate.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.DebugTools;
using static Cyrotor.Diagnostics;
using Cyrotor.Endless.AI.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;

[Diagnostics.Tag("Pathfinding")]
public class PathfindingAStar
{
	/// <summary>
	/// Per-tile search record held in the astar grid and reused across searches; its values belong
	/// to a search only while PathfindingRequestId equals that search's id.
	/// </summary>
	public class Node : IComparable<Node>
	{
		public enum NodeEvaluationState : byte
		{
			None,
			Open,
			Close
		}

		/// <summary>
		/// Fraction of a turn's movement left on arriving at this tile: 1 is a full turn, and 0 or
		/// less means none is left.
		/// </summary>
		public float CurrentMovementRatio;

		/// <summary>
		/// Accumulated cost from the start in turn fractions; in FindPath and FindLocation this
		/// includes any unused remainder of a turn charged before moving onto a tile where the unit
		/// cannot stop. Infinity means not reached yet.
		/// </summary>
		public float DistanceFromStart;

		public WorldPosition Position;

		/// <summary>
		/// Predecessor on the best route found so far; BuildWorldPath and the backward walk over
		/// unstoppable tiles both follow this chain.
		/// </summary>
		public Node Previous;

		/// <summary>
		/// Heap key: DistanceFromStart, plus the heuristic in FindPath.
		/// </summary>
		public float Score;

		/// <summary>
		/// Id of the search that last wrote this node; 255 marks a node that no search has stamped,
		/// because ids in use run from 0 to 254.
		/// </summary>
		public byte PathfindingRequestId;

		/// <summary>
		/// Open means queued in the heap for the current search, and Close means already expanded.
		/// </summary>
		public NodeEvaluationState State;

		public Node(WorldPosition position)
		{
			CurrentMovementRatio = 0f;
			DistanceFromStart = float.PositiveInfinity;
			Score = float.PositiveInfinity;
			Previous = null;
			PathfindingRequestId = 255;
			Position = position;
			State = NodeEvaluationState.None;
		}

		/// <summary>
		/// Puts every field except Position back to the values the constructor sets.
		/// </summary>
		public void ResetAStarCache()
		{
			CurrentMovementRatio = 0f;
			DistanceFromStart = float.PositiveInfinity;
			Score = float.PositiveInfinity;
			Previous = null;
			PathfindingRequestId = 255;
			State = NodeEvaluationState.None;
		}

		/// <summary>
		/// Orders nodes by Score alone, so two nodes with equal Score compare as equal.
		/// </summary>
		public int CompareTo(Node other)
		{
			return Score.CompareTo(other.Score);
		}
	}

	/// <summary>
	/// Test run on each tile as it is closed. FindLocation and FillWithValidLocation pass
	/// WorldPosition.Invalid as goal, while FindPath passes the real goal.
	/// </summary>
	public delegate bool StopPredicate(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, PathfindingWorldContext pathfindingWorldContext, WorldPosition evaluatedPosition, PathfindingFlags flags);

	/// <summary>
	/// Lowest cost a single transition is expected to have; the non-greedy heuristic multiplies
	/// distance by it.
	/// </summary>
	private readonly float minimumTransitionCost;

	/// <summary>
	/// Frontier of the current search, cleared at the start of each search. A node can be added
	/// more than once, and entries already closed are skipped when they are removed.
	/// </summary>
	private BinaryHeap<Node> openSet;

	/// <summary>
	/// One Node per tile, indexed [row, column]; null until Load runs.
	/// </summary>
	private Node[,] astar;

	private IPathfindingService pathfindingService;

	private World world;

	/// <summary>
	/// Shared buffer in which BuildWorldPath assembles a path before copying it into the result.
	/// </summary>
	private List<WorldPosition> pathBuildingCache;

	/// <summary>
	/// Ground region label per tile written by UpdateGraphConnectivity: 0 for a tile not passable
	/// by ground, 1 to 254 for a region from one flood fill, and 255 for a tile never labelled.
	/// </summary>
	private byte[,] groundCapacityConnectivityGraph;

	/// <summary>
	/// Starts at 255, so the first search wraps it to 0 and sweeps every node.
	/// </summary>
	private byte pathfindingRequestId = 255;

	/// <summary>
	/// Sizes the heap to the tile count and the path buffer to one row's width, then fetches the
	/// pathfinding service; the node grid is built later by Load.
	/// </summary>
	public PathfindingAStar(World world, float minimumTransitionCost)
	{
		if (world == null)
		{
			throw new ArgumentNullException("world");
		}
		Diagnostics.Assert(world != null);
		this.world = world;
		this.minimumTransitionCost = minimumTransitionCost;
		int capacity = world.WorldParameters.Columns * world.WorldParameters.Rows;
		openSet = new BinaryHeap<Node>(capacity);
		pathBuildingCache = new List<WorldPosition>(world.WorldParameters.Columns);
		// Looks up the global game service, then takes the pathfinding service from that game's
		// own services; every search and Load depend on it.
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		pathfindingService = service.Game.Services.GetService<IPathfindingService>();
	}

	/// <summary>
	/// Runs a cost-ordered search with no heuristic (Score equals DistanceFromStart) from start and
	/// returns the path to the first closed tile that stopPredicate accepts. Returns null when the
	/// predicate is null, when no tile qualifies, or when the accepted tile is start itself,
	/// because BuildWorldPath needs at least two positions. It writes
	/// pathfindingContext.CurrentMovementRatio as it goes.
	/// </summary>
	public PathfindingResult FindLocation(WorldPosition start, PathfindingContext pathfindingContext, StopPredicate stopPredicate, PathfindingWorldContext pathfindingWorldContext = null, PathfindingFlags flags = PathfindingFlags.None)
	{
		Diagnostics.Assert(astar != null);
		Diagnostics.Assert(world != null);
		if (stopPredicate == null)
		{
			return null;
		}
		// Advances the request id so nodes stamped by earlier searches read as stale. From 253 it
		// becomes 254; from 254, or the initial 255, it wraps to 0 and every node is swept, since
		// after a wrap old stamps could otherwise equal or exceed the new id. This sweep clears
		// distances, scores, links and stamps.
		if (pathfindingRequestId + 1 < 255)
		{
			pathfindingRequestId++;
		}
		else
		{
			pathfindingRequestId = 0;
			for (short i = 0; i < astar.GetLength(0); i = (short)(i + 1))
			{
				for (short j = 0; j < astar.GetLength(1); j = (short)(j + 1))
				{
					Node node = astar[i, j];
					node.DistanceFromStart = float.PositiveInfinity;
					node.Score = float.PositiveInfinity;
					node.Previous = null;
					node.PathfindingRequestId = 255;
				}
			}
		}
		Diagnostics.Assert(openSet != null);
		openSet.Clear();
		// start indexes the grid directly as [Row, Column], so it must be a valid in-range
		// position.
		Node startNode = astar[start.Row, start.Column];
		// A context ratio of 0 or less is read as a fresh turn: 0.4 stays 0.4, while 0 becomes 1.
		startNode.CurrentMovementRatio = ((!(pathfindingContext.CurrentMovementRatio > 0f)) ? 1f : pathfindingContext.CurrentMovementRatio);
		startNode.DistanceFromStart = 0f;
		startNode.Previous = null;
		startNode.PathfindingRequestId = pathfindingRequestId;
		startNode.Score = startNode.DistanceFromStart;
		startNode.State = Node.NodeEvaluationState.Open;
		openSet.Add(startNode);
		PathfindingResult result = null;
		while (openSet.Count > 0)
		{
			Node currentNode = openSet.Remove();
			// After a distance improves, a node can sit in the heap more than once; any copy
			// removed after the node is closed is skipped here.
			if (currentNode.State == Node.NodeEvaluationState.Close)
			{
				continue;
			}
			currentNode.State = Node.NodeEvaluationState.Close;
			// The predicate runs when a tile is closed rather than when it is first reached, so
			// the accepted tile is the first one taken from the heap that passes.
			if (stopPredicate(start, WorldPosition.Invalid, pathfindingContext, pathfindingWorldContext, currentNode.Position, flags))
			{
				result = BuildWorldPath(startNode, currentNode, pathfindingContext, flags);
				break;
			}
			// The context now carries this node's remaining movement, so the service calls and the
			// wasted-turn test below see it; the caller's context keeps the last value written
			// after the search returns.
			pathfindingContext.CurrentMovementRatio = currentNode.CurrentMovementRatio;
			bool isCurrentTileStopable = pathfindingService.IsTileStopable(currentNode.Position, pathfindingContext, flags);
			float movementSinceLastStop = 0f;
			// When the unit cannot stop here, this sums the turn fractions of each step back to
			// the last tile it could stop on, or to the start. Example: stop tile S, then
			// unstoppable A and current B, with steps costing 0.6 and 0.5, gives 1.1.
			if (!isCurrentTileStopable && currentNode.Previous != null)
			{
				Node stepNode = currentNode;
				Node previousStepNode = currentNode.Previous;
				do
				{
					float transitionCost = pathfindingService.GetTransitionCost(previousStepNode.Position, stepNode.Position, pathfindingContext, flags);
					float maximumMovementPoints = pathfindingService.GetMaximumMovementPoints(stepNode.Position, pathfindingContext, flags);
					Diagnostics.Assert(maximumMovementPoints > 0f);
					movementSinceLastStop += transitionCost / maximumMovementPoints;
					stepNode = previousStepNode;
					previousStepNode = stepNode.Previous;
				}
				while (stepNode != null && previousStepNode != null && !pathfindingService.IsTileStopable(stepNode.Position, pathfindingContext, flags));
			}
			float movementRatio = currentNode.CurrentMovementRatio;
			int rowParity = currentNode.Position.Row % 2;
			// The tiles form offset hex rows, so the six neighbour offsets depend on whether the
			// row is even or odd.
			for (int k = 0; k < 6; k++)
			{
				int[] neighborOffset = WorldPosition.NeighborOffsets[rowParity][k];
				// GetValidPosition maps the raw neighbour onto the world and can return an invalid
				// position, which is skipped.
				WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(currentNode.Position.Row + neighborOffset[0], currentNode.Position.Column + neighborOffset[1]), world.WorldParameters);
				if (!validPosition.IsValid)
				{
					continue;
				}
				Node neighbourNode = astar[validPosition.Row, validPosition.Column];
				// Only nodes closed in this search are final; a Close state left by an earlier
				// search does not block the neighbour.
				if (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close)
				{
					continue;
				}
				// Tiles outside the world context's SearchArea are never entered.
				if (pathfindingWorldContext != null && !pathfindingWorldContext.SearchArea.Contains(validPosition, world.WorldParameters))
				{
					continue;
				}
				// An infinite cost marks a move that cannot be made.
				float neighbourTransitionCost = pathfindingService.GetTransitionCost(currentNode.Position, validPosition, pathfindingContext, flags);
				if (float.IsPositiveInfinity(neighbourTransitionCost))
				{
					continue;
				}
				float neighbourMaximumMovementPoints = pathfindingService.GetMaximumMovementPoints(validPosition, pathfindingContext, flags);
				if (neighbourMaximumMovementPoints <= 0f)
				{
					continue;
				}
				// Cost of the step as a fraction of a full turn on the neighbour's movement
				// maximum. Example: transition cost 2 with 4 maximum movement points gives 0.5.
				float stepCost = neighbourTransitionCost / neighbourMaximumMovementPoints;
				float totalStepCost = stepCost;
				bool isNeighbourStopable = pathfindingService.IsTileStopable(neighbourNode.Position, pathfindingContext, flags);
				movementRatio = currentNode.CurrentMovementRatio;
				// If this step uses up the rest of the turn onto a tile where the unit may not
				// stop, the unused remainder is charged as well and the move counts as made from a
				// fresh turn. Example: 0.3 left and stepCost 0.5 give totalStepCost 0.8, and the
				// neighbour ends with 1 - 0.5 = 0.5.
				if (!isNeighbourStopable && pathfindingContext.CurrentMovementRatio <= totalStepCost)
				{
					totalStepCost += pathfindingContext.CurrentMovementRatio;
					// This overwrites movementRatio for this neighbour only; it is reset for each neighbour.
					movementRatio = 1f;
				}
				// A run of unstoppable tiles worth a whole turn or more cannot be extended, so
				// every neighbour of this node is dropped.
				if (!isCurrentTileStopable && movementSinceLastStop >= 1f)
				{
					continue;
				}
				// Lazy reset: a node last stamped by an earlier search is cleared before use.
				// Nodes left at 255 by the wrap sweep are not below any id and skip this, having
				// been cleared by the sweep.
				if (neighbourNode.PathfindingRequestId < pathfindingRequestId)
				{
					neighbourNode.CurrentMovementRatio = 0f;
					neighbourNode.Previous = null;
					neighbourNode.DistanceFromStart = float.PositiveInfinity;
					neighbourNode.Score = float.PositiveInfinity;
					neighbourNode.PathfindingRequestId = byte.MaxValue;
					neighbourNode.State = Node.NodeEvaluationState.None;
				}
				float newDistance = currentNode.DistanceFromStart + totalStepCost;
				// An open node is updated only by a strictly shorter distance; a node in any other
				// state is always taken.
				if (neighbourNode.State == Node.NodeEvaluationState.Open && !(newDistance < neighbourNode.DistanceFromStart))
				{
					continue;
				}
				neighbourNode.State = Node.NodeEvaluationState.Open;
				neighbourNode.Previous = currentNode;
				neighbourNode.DistanceFromStart = newDistance;
				neighbourNode.CurrentMovementRatio = movementRatio - stepCost;
				bool canStopAtNeighbour = pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags);
				// A stoppable tile reached with no movement left starts the next turn there with
				// full movement, while an unstoppable one keeps its ratio. Example: 0.4 left and
				// stepCost 0.5 onto a stoppable tile gives -0.1, which is raised to 1.
				if (neighbourNode.CurrentMovementRatio <= 0f)
				{
					if (canStopAtNeighbour)
					{
						neighbourNode.CurrentMovementRatio = 1f;
					}
				}
				neighbourNode.Score = neighbourNode.DistanceFromStart;
				neighbourNode.PathfindingRequestId = pathfindingRequestId;
				// The node is added again even if it is already queued; the older entry is skipped
				// once the node has been closed.
				openSet.Add(neighbourNode);
			}
		}
		return result;
	}

	/// <summary>
	/// Floods out from start within the movement left and appends to validPositions every closed
	/// tile that validPredicate accepts, without clearing the list first. Unlike FindLocation, it
	/// charges no unused turn remainder, never refills a neighbour's ratio, and does not expand a
	/// node with a ratio of 0 or less, so it stays within the start's remaining movement. Does
	/// nothing when the predicate is null.
	/// </summary>
	public void FillWithValidLocation(WorldPosition start, PathfindingContext pathfindingContext, StopPredicate validPredicate, PathfindingWorldContext pathfindingWorldContext, PathfindingFlags flags, ref List<WorldPosition> validPositions)
	{
		Diagnostics.Assert(astar != null);
		Diagnostics.Assert(world != null);
		if (validPredicate == null)
		{
			return;
		}
		if (pathfindingRequestId + 1 < 255)
		{
			pathfindingRequestId++;
		}
		else
		{
			pathfindingRequestId = 0;
			for (short i = 0; i < astar.GetLength(0); i = (short)(i + 1))
			{
				for (short j = 0; j < astar.GetLength(1); j = (short)(j + 1))
				{
					Node node = astar[i, j];
					node.DistanceFromStart = float.PositiveInfinity;
					node.Score = float.PositiveInfinity;
					node.Previous = null;
					node.PathfindingRequestId = 255;
				}
			}
		}
		Diagnostics.Assert(openSet != null);
		openSet.Clear();
		Node startNode = astar[start.Row, start.Column];
		startNode.CurrentMovementRatio = ((!(pathfindingContext.CurrentMovementRatio > 0f)) ? 1f : pathfindingContext.CurrentMovementRatio);
		startNode.DistanceFromStart = 0f;
		startNode.Previous = null;
		startNode.PathfindingRequestId = pathfindingRequestId;
		startNode.Score = startNode.DistanceFromStart;
		startNode.State = Node.NodeEvaluationState.Open;
		openSet.Add(startNode);
		while (openSet.Count > 0)
		{
			Node currentNode = openSet.Remove();
			if (currentNode.State != Node.NodeEvaluationState.Close)
			{
				currentNode.State = Node.NodeEvaluationState.Close;
				if (validPredicate(start, WorldPosition.Invalid, pathfindingContext, pathfindingWorldContext, currentNode.Position, flags))
				{
					validPositions.Add(currentNode.Position);
				}
				// Out of movement: the tile can still be collected, but nothing beyond it is
				// reached.
				if (currentNode.CurrentMovementRatio <= 0f)
				{
					continue;
				}
				pathfindingContext.CurrentMovementRatio = currentNode.CurrentMovementRatio;
				bool isCurrentTileStopable = pathfindingService.IsTileStopable(currentNode.Position, pathfindingContext, flags);
				float movementSinceLastStop = 0f;
				if (!isCurrentTileStopable && currentNode.Previous != null)
				{
					Node stepNode = currentNode;
					Node previousStepNode = currentNode.Previous;
					do
					{
						float transitionCost = pathfindingService.GetTransitionCost(previousStepNode.Position, stepNode.Position, pathfindingContext, flags);
						float maximumMovementPoints = pathfindingService.GetMaximumMovementPoints(stepNode.Position, pathfindingContext, flags);
						Diagnostics.Assert(maximumMovementPoints > 0f);
						movementSinceLastStop += transitionCost / maximumMovementPoints;
						stepNode = previousStepNode;
						previousStepNode = stepNode.Previous;
					}
					while (stepNode != null && previousStepNode != null && !pathfindingService.IsTileStopable(stepNode.Position, pathfindingContext, flags));
				}
				// Here the whole-turn test on unstoppable runs comes before the neighbour loop and
				// skips that loop entirely.
				if (!isCurrentTileStopable && movementSinceLastStop >= 1f)
				{
					continue;
				}
				float movementRatio = currentNode.CurrentMovementRatio;
				int rowParity = currentNode.Position.Row % 2;
				for (int k = 0; k < 6; k++)
				{
					int[] neighborOffset = WorldPosition.NeighborOffsets[rowParity][k];
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(currentNode.Position.Row + neighborOffset[0], currentNode.Position.Column + neighborOffset[1]), world.WorldParameters);
					if (!validPosition.IsValid)
					{
						continue;
					}
					Node neighbourNode = astar[validPosition.Row, validPosition.Column];
					if (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close)
					{
						continue;
					}
					if (pathfindingWorldContext != null && !pathfindingWorldContext.SearchArea.Contains(validPosition, world.WorldParameters))
					{
						continue;
					}
					float neighbourTransitionCost = pathfindingService.GetTransitionCost(currentNode.Position, validPosition, pathfindingContext, flags);
					if (!float.IsPositiveInfinity(neighbourTransitionCost))
					{
						float neighbourMaximumMovementPoints = pathfindingService.GetMaximumMovementPoints(validPosition, pathfindingContext, flags);
						if (neighbourMaximumMovementPoints > 0f)
						{
							float stepCost = neighbourTransitionCost / neighbourMaximumMovementPoints;
							float totalStepCost = stepCost;
							// Same lazy reset as in FindLocation; CurrentMovementRatio is left
							// alone because it is assigned below.
							if (neighbourNode.PathfindingRequestId < pathfindingRequestId)
							{
								neighbourNode.Previous = null;
								neighbourNode.DistanceFromStart = float.PositiveInfinity;
								neighbourNode.Score = float.PositiveInfinity;
								neighbourNode.PathfindingRequestId = 255;
								neighbourNode.State = Node.NodeEvaluationState.None;
							}
							float newDistance = currentNode.DistanceFromStart + totalStepCost;
							if (neighbourNode.State != Node.NodeEvaluationState.Open || !(newDistance >= neighbourNode.DistanceFromStart))
							{
								neighbourNode.State = Node.NodeEvaluationState.Open;
								neighbourNode.Previous = currentNode;
								neighbourNode.DistanceFromStart = newDistance;
								neighbourNode.CurrentMovementRatio = movementRatio - stepCost;
								bool canStopAtNeighbour = pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags);
								// Only tiles with movement left, or tiles where the unit may stop,
								// are queued. A stoppable tile with no movement left is queued so
								// it can still be collected, and the ratio check above stops it
								// from expanding.
								if (!(neighbourNode.CurrentMovementRatio <= 0f) || canStopAtNeighbour)
								{
									neighbourNode.Score = neighbourNode.DistanceFromStart;
									neighbourNode.PathfindingRequestId = pathfindingRequestId;
									openSet.Add(neighbourNode);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Default test for FindPath. It accepts the goal itself when the unit may stop there. When it
	/// may not, it accepts any stoppable tile whose transition to the goal is finite once
	/// IgnoreArmies, IgnoreOtherEmpireDistrict, IgnorePOI, IgnoreSieges and IgnoreDiplomacy are
	/// added to flags, so the path can end on a tile from which the goal is reached in one
	/// transition.
	/// </summary>
	public bool DefaultStopPredicate(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, PathfindingWorldContext pathfindingWorldContext, WorldPosition evaluatedPosition, PathfindingFlags flags)
	{
		bool isGoalStopable = pathfindingService.IsTileStopable(goal, pathfindingContext, flags, pathfindingWorldContext);
		if (isGoalStopable && evaluatedPosition.Row == goal.Row && evaluatedPosition.Column == goal.Column)
		{
			return true;
		}
		if (!isGoalStopable && !float.IsPositiveInfinity(pathfindingService.GetTransitionCost(evaluatedPosition, goal, pathfindingContext, flags | PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges | PathfindingFlags.IgnoreDiplomacy, pathfindingWorldContext)) && pathfindingService.IsTileStopable(evaluatedPosition, pathfindingContext, flags, pathfindingWorldContext))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A* search from start toward goal: Score adds Heuristic to DistanceFromStart, and the
	/// expansion and turn rules otherwise match FindLocation, with worldContext also passed to the
	/// service. Returns the path to the first closed tile accepted by stopPredicate, or by
	/// DefaultStopPredicate when none is given, and returns null in the same cases as FindLocation.
	/// </summary>
	public PathfindingResult FindPath(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, StopPredicate stopPredicate = null, PathfindingWorldContext worldContext = null, PathfindingFlags flags = PathfindingFlags.None)
	{
		Diagnostics.Assert(astar != null);
		Diagnostics.Assert(world != null);
		if (stopPredicate == null)
		{
			stopPredicate = DefaultStopPredicate;
		}
		if (pathfindingRequestId + 1 < 255)
		{
			pathfindingRequestId++;
		}
		else
		{
			pathfindingRequestId = 0;
			// Unlike the sweeps in the other two searches, this one also clears
			// CurrentMovementRatio and State.
			for (short i = 0; i < astar.GetLength(0); i = (short)(i + 1))
			{
				for (short j = 0; j < astar.GetLength(1); j = (short)(j + 1))
				{
					Node node = astar[i, j];
					node.CurrentMovementRatio = 0f;
					node.DistanceFromStart = float.PositiveInfinity;
					node.Score = float.PositiveInfinity;
					node.Previous = null;
					node.PathfindingRequestId = 255;
					node.State = Node.NodeEvaluationState.None;
				}
			}
		}
		Diagnostics.Assert(openSet != null);
		openSet.Clear();
		Node startNode = astar[start.Row, start.Column];
		startNode.CurrentMovementRatio = ((!(pathfindingContext.CurrentMovementRatio > 0f)) ? 1f : pathfindingContext.CurrentMovementRatio);
		startNode.DistanceFromStart = 0f;
		startNode.Previous = null;
		startNode.PathfindingRequestId = pathfindingRequestId;
		startNode.Score = startNode.DistanceFromStart + Heuristic(start, goal, pathfindingContext);
		startNode.State = Node.NodeEvaluationState.Open;
		openSet.Add(startNode);
		PathfindingResult result = null;
		while (openSet.Count > 0)
		{
			Node currentNode = openSet.Remove();
			if (currentNode.State == Node.NodeEvaluationState.Close)
			{
				continue;
			}
			currentNode.State = Node.NodeEvaluationState.Close;
			if (stopPredicate(start, goal, pathfindingContext, worldContext, currentNode.Position, flags))
			{
				result = BuildWorldPath(startNode, currentNode, pathfindingContext, flags);
				break;
			}
			pathfindingContext.CurrentMovementRatio = currentNode.CurrentMovementRatio;
			bool isCurrentTileStopable = pathfindingService.IsTileStopable(currentNode.Position, pathfindingContext, flags, worldContext);
			float movementSinceLastStop = 0f;
			if (!isCurrentTileStopable && currentNode.Previous != null)
			{
				Node stepNode = currentNode;
				Node previousStepNode = currentNode.Previous;
				do
				{
					float transitionCost = pathfindingService.GetTransitionCost(previousStepNode.Position, stepNode.Position, pathfindingContext, flags, worldContext);
					float maximumMovementPoints = pathfindingService.GetMaximumMovementPoints(stepNode.Position, pathfindingContext, flags);
					Diagnostics.Assert(maximumMovementPoints > 0f);
					movementSinceLastStop += transitionCost / maximumMovementPoints;
					stepNode = previousStepNode;
					previousStepNode = stepNode.Previous;
				}
				while (stepNode != null && previousStepNode != null && !pathfindingService.IsTileStopable(stepNode.Position, pathfindingContext, flags, worldContext));
			}
			float movementRatio = currentNode.CurrentMovementRatio;
			int rowParity = currentNode.Position.Row % 2;
			for (int k = 0; k < 6; k++)
			{
				int[] neighborOffset = WorldPosition.NeighborOffsets[rowParity][k];
				WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(currentNode.Position.Row + neighborOffset[0], currentNode.Position.Column + neighborOffset[1]), world.WorldParameters);
				if (!validPosition.IsValid)
				{
					continue;
				}
				Node neighbourNode = astar[validPosition.Row, validPosition.Column];
				if (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close)
				{
					continue;
				}
				// A world context without a SearchArea does not limit the search.
				if (worldContext != null && worldContext.SearchArea != null && !worldContext.SearchArea.Contains(validPosition, world.WorldParameters))
				{
					continue;
				}
				float neighbourTransitionCost = pathfindingService.GetTransitionCost(currentNode.Position, validPosition, pathfindingContext, flags, worldContext);
				if (float.IsPositiveInfinity(neighbourTransitionCost))
				{
					continue;
				}
				float neighbourMaximumMovementPoints = pathfindingService.GetMaximumMovementPoints(validPosition, pathfindingContext, flags);
				if (neighbourMaximumMovementPoints <= 0f)
				{
					continue;
				}
				float stepCost = neighbourTransitionCost / neighbourMaximumMovementPoints;
				float totalStepCost = stepCost;
				bool isNeighbourStopable = pathfindingService.IsTileStopable(neighbourNode.Position, pathfindingContext, flags, worldContext);
				movementRatio = currentNode.CurrentMovementRatio;
				if (!isNeighbourStopable && pathfindingContext.CurrentMovementRatio <= totalStepCost)
				{
					totalStepCost += pathfindingContext.CurrentMovementRatio;
					movementRatio = 1f;
				}
				if (!isCurrentTileStopable && movementSinceLastStop >= 1f)
				{
					continue;
				}
				if (neighbourNode.PathfindingRequestId < pathfindingRequestId)
				{
					neighbourNode.CurrentMovementRatio = 0f;
					neighbourNode.Previous = null;
					neighbourNode.DistanceFromStart = float.PositiveInfinity;
					neighbourNode.Score = float.PositiveInfinity;
					neighbourNode.PathfindingRequestId = byte.MaxValue;
					neighbourNode.State = Node.NodeEvaluationState.None;
				}
				float newDistance = currentNode.DistanceFromStart + totalStepCost;
				if (neighbourNode.State == Node.NodeEvaluationState.Open && !(newDistance < neighbourNode.DistanceFromStart))
				{
					continue;
				}
				neighbourNode.State = Node.NodeEvaluationState.Open;
				neighbourNode.Previous = currentNode;
				neighbourNode.DistanceFromStart = newDistance;
				neighbourNode.CurrentMovementRatio = movementRatio - stepCost;
				bool canStopAtNeighbour = pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags, worldContext);
				if (neighbourNode.CurrentMovementRatio <= 0f && canStopAtNeighbour)
				{
					neighbourNode.CurrentMovementRatio = 1f;
				}
				neighbourNode.Score = neighbourNode.DistanceFromStart + Heuristic(neighbourNode.Position, goal, pathfindingContext);
				neighbourNode.PathfindingRequestId = pathfindingRequestId;
				openSet.Add(neighbourNode);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the ground region label computed by Load: 0 means not passable by ground, and labels
	/// 1 to 254 come from a flood fill through finite ground transitions. Throws for an invalid
	/// position.
	/// </summary>
	public byte GetGroundCapacityConnectivityGraphIndex(WorldPosition position)
	{
		if (!position.IsValid)
		{
			throw new ArgumentException("Position argument is not valid.");
		}
		Diagnostics.Assert(groundCapacityConnectivityGraph != null);
		return groundCapacityConnectivityGraph[position.Row, position.Column];
	}

	/// <summary>
	/// Builds a fresh node grid, which discards all earlier search state, then labels ground
	/// regions; the searches and region queries assert that this has run.
	/// </summary>
	public void Load()
	{
		Diagnostics.Assert(world != null);
		astar = new Node[world.WorldParameters.Rows, world.WorldParameters.Columns];
		short row = 0;
		while (row < world.WorldParameters.Rows)
		{
			short column = 0;
			while (column < world.WorldParameters.Columns)
			{
				astar[row, column] = new Node(new WorldPosition(row, column));
				column = (short)(column + 1);
			}
			row = (short)(row + 1);
		}
		UpdateGraphConnectivity();
	}

	/// <summary>
	/// Follows Previous links from goalNode back to startNode, inserting at the front so the list
	/// runs from start to goal. Returns null if the chain ends before reaching the start, or if the
	/// path holds a single position, meaning goal is start. ToArray copies the list, so the shared
	/// buffer is free for the next call.
	/// </summary>
	private PathfindingResult BuildWorldPath(Node startNode, Node goalNode, PathfindingContext pathfindingContext, PathfindingFlags flags = PathfindingFlags.None)
	{
		pathBuildingCache.Clear();
		pathBuildingCache.Insert(0, goalNode.Position);
		Node node = goalNode;
		while (node != startNode)
		{
			if (node.Previous != null)
			{
				node = node.Previous;
				pathBuildingCache.Insert(0, node.Position);
				continue;
			}
			return null;
		}
		if (pathBuildingCache.Count >= 2)
		{
			return new PathfindingResult(pathBuildingCache.ToArray(), pathfindingContext, flags);
		}
		return null;
	}

	/// <summary>
	/// Estimates the remaining cost in turn fractions from the distance between the two positions.
	/// Non-greedy: distance times minimumTransitionCost over the larger movement maximum, for
	/// example distance 8, minimum cost 1, land 4 and water 6 give 8/6 ≈ 1.33; this stays at or
	/// under the true cost only if every step costs at least minimumTransitionCost and no tile
	/// grants more than that maximum. Greedy: 0.75 of the distance over the smaller nonzero
	/// maximum, for example 8 × 0.75 / 4 = 1.5, which can exceed the true cost.
	/// </summary>
	private float Heuristic(WorldPosition startPosition, WorldPosition goalPosition, PathfindingContext pathfindingContext)
	{
		if (pathfindingContext.Greedy)
		{
			float smallestMaximumMovementPoints = pathfindingContext.MaximumMovementPointsOnLand;
			// If both maxima are 0, smallestMaximumMovementPoints stays 0 and the division gives infinity.
			if (pathfindingContext.MaximumMovementPointsOnLand == 0f)
			{
				smallestMaximumMovementPoints = pathfindingContext.MaximumMovementPointsOnWater;
			}
			else if (pathfindingContext.MaximumMovementPointsOnWater != 0f)
			{
				smallestMaximumMovementPoints = Math.Min(pathfindingContext.MaximumMovementPointsOnLand, pathfindingContext.MaximumMovementPointsOnWater);
			}
			float distance = WorldPosition.GetDistance(startPosition, goalPosition, world.WorldParameters.IsCyclicWorld, world.WorldParameters.Columns);
			distance *= 0.75f;
			return distance / smallestMaximumMovementPoints;
		}
		float largestMaximumMovementPoints = Math.Max(pathfindingContext.MaximumMovementPointsOnLand, pathfindingContext.MaximumMovementPointsOnWater);
		float estimatedCost = WorldPosition.GetDistance(startPosition, goalPosition, world.WorldParameters.IsCyclicWorld, world.WorldParameters.Columns) * minimumTransitionCost;
		return estimatedCost / largestMaximumMovementPoints;
	}

	/// <summary>
	/// Labels connected ground regions with breadth-first flood fills, each seeded at the next tile
	/// in row-major order that no fill has visited yet. A fill gives passable tiles the current
	/// region number and gives an impassable tile 0; the number advances only after a fill that
	/// labelled something, so region numbers start at 1 with no gaps.
	/// </summary>
	private void UpdateGraphConnectivity()
	{
		Diagnostics.Assert(world != null);
		byte regionNumber = 1;
		WorldParameters worldParameters = world.WorldParameters;
		short rows = worldParameters.Rows;
		short columns = world.WorldParameters.Columns;
		int tileCount = rows * columns;
		bool[] visited = new bool[tileCount];
		Queue<WorldPosition> queue = new Queue<WorldPosition>(tileCount);
		groundCapacityConnectivityGraph = new byte[rows, columns];
		for (short row = 0; row < rows; row = (short)(row + 1))
		{
			for (short column = 0; column < columns; column = (short)(column + 1))
			{
				// 255 marks a tile no fill has labelled yet, and neighbours are enqueued only
				// while they still hold it.
				groundCapacityConnectivityGraph[row, column] = byte.MaxValue;
				visited[row * columns + column] = false;
			}
		}
		int tileIndex = 0;
		while (tileIndex < tileCount)
		{
			int seedRow = tileIndex / columns;
			int seedColumn = tileIndex % columns;
			WorldPosition position = new WorldPosition(seedRow, seedColumn);
			// tileIndex already points past the seed; the scan after the fill moves it on past
			// visited tiles.
			tileIndex++;
			queue.Enqueue(position);
			bool labelledAnyTile = false;
			while (queue.Count > 0)
			{
				position = queue.Dequeue();
				// visited marks every tile dequeued by any fill, and the next-seed scan reads it.
				visited[position.Row * columns + position.Column] = true;
				if (pathfindingService.IsTilePassable(position, PathfindingMovementCapacity.Ground, PathfindingFlags.None))
				{
					labelledAnyTile = true;
					groundCapacityConnectivityGraph[position.Row, position.Column] = regionNumber;
				}
				else
				{
					// An impassable tile gets 0 and ends the loop over the queue, so an impassable
					// seed uses up no region number.
					groundCapacityConnectivityGraph[position.Row, position.Column] = 0;
					break;
				}
				int rowParity = position.Row % 2;
				for (int i = 0; i < 6; i++)
				{
					int[] neighborOffset = WorldPosition.NeighborOffsets[rowParity][i];
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(position.Row + neighborOffset[0], position.Column + neighborOffset[1]), world.WorldParameters);
					if (!validPosition.IsValid)
					{
						continue;
					}
					float transitionCost = pathfindingService.GetTransitionCost(position, validPosition, PathfindingMovementCapacity.Ground, PathfindingFlags.None);
					if (float.IsPositiveInfinity(transitionCost))
					{
						continue;
					}
					// A tile labelled already, in this fill, in an earlier one, or as 0, has been
					// handled.
					if (groundCapacityConnectivityGraph[validPosition.Row, validPosition.Column] != byte.MaxValue)
					{
						continue;
					}
					// Tiles are labelled when dequeued rather than when enqueued, so this linear
					// scan of the queue keeps a tile from being queued twice.
					bool alreadyQueued = false;
					foreach (WorldPosition queuedPosition in queue)
					{
						if (queuedPosition == validPosition)
						{
							alreadyQueued = true;
							break;
						}
					}
					if (!alreadyQueued)
					{
						queue.Enqueue(validPosition);
					}
				}
			}
			if (labelledAnyTile)
			{
				regionNumber = (byte)(regionNumber + 1);
				// Region numbers have to stay below 255, the unlabelled marker.
				Diagnostics.Assert(regionNumber < 255);
			}
			// The next seed is the first tile in row-major order that no fill has dequeued.
			// Example on a 3-column grid: after a fill covering tiles 0, 1 and 3, the next seed is
			// tile 2.
			while (tileIndex < visited.Length && visited[tileIndex])
			{
				tileIndex++;
			}
		}
	}
}
