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
	public class Node : IComparable<Node>
	{
		public enum NodeEvaluationState : byte
		{
			None,
			Open,
			Close
		}

		public float CurrentMovementRatio;

		public float DistanceFromStart;

		public WorldPosition Position;

		public Node Previous;

		public float Score;

		public byte PathfindingRequestId;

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

		public void ResetAStarCache()
		{
			CurrentMovementRatio = 0f;
			DistanceFromStart = float.PositiveInfinity;
			Score = float.PositiveInfinity;
			Previous = null;
			PathfindingRequestId = 255;
			State = NodeEvaluationState.None;
		}

		public int CompareTo(Node other)
		{
			return Score.CompareTo(other.Score);
		}
	}

	public delegate bool StopPredicate(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, PathfindingWorldContext pathfindingWorldContext, WorldPosition evaluatedPosition, PathfindingFlags flags);

	private readonly float minimumTransitionCost;

	private BinaryHeap<Node> openSet;

	private Node[,] astar;

	private IPathfindingService pathfindingService;

	private World world;

	private List<WorldPosition> pathBuildingCache;

	private byte[,] groundCapacityConnectivityGraph;

	private byte pathfindingRequestId = 255;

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
		IGameService service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		pathfindingService = service.Game.Services.GetService<IPathfindingService>();
	}

	/// <summary>
	/// Dijkstra-style search with no heuristic. It returns the path to the first closed tile that
	/// satisfies stopPredicate, or null when no tile does or when stopPredicate is null. It changes
	/// pathfindingContext.CurrentMovementRatio as a side effect.
	/// </summary>
	public PathfindingResult FindLocation(WorldPosition start, PathfindingContext pathfindingContext, StopPredicate stopPredicate, PathfindingWorldContext pathfindingWorldContext = null, PathfindingFlags flags = PathfindingFlags.None)
	{
		Diagnostics.Assert(astar != null);
		Diagnostics.Assert(world != null);
		if (stopPredicate == null)
		{
			return null;
		}
		// Every search gets a new request id, so nodes left over from earlier searches can be told
		// apart without clearing the whole grid. Before the byte would reach 255 (the value
		// meaning "untouched"), the id restarts at 0 and every node is reset once.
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
		Node node2 = astar[start.Row, start.Column];
		// A ratio of 0 or less from the caller is treated as starting with full movement.
		node2.CurrentMovementRatio = ((!(pathfindingContext.CurrentMovementRatio > 0f)) ? 1f : pathfindingContext.CurrentMovementRatio);
		node2.DistanceFromStart = 0f;
		node2.Previous = null;
		node2.PathfindingRequestId = pathfindingRequestId;
		node2.Score = node2.DistanceFromStart;
		node2.State = Node.NodeEvaluationState.Open;
		openSet.Add(node2);
		PathfindingResult result = null;
		while (openSet.Count > 0)
		{
			Node node3 = openSet.Remove();
			// The heap may hold the same node several times after its cost improves, so copies
			// that were already closed are skipped.
			if (node3.State == Node.NodeEvaluationState.Close)
			{
				continue;
			}
			node3.State = Node.NodeEvaluationState.Close;
			// The goal is passed as Invalid because this search has no single target.
			if (stopPredicate(start, WorldPosition.Invalid, pathfindingContext, pathfindingWorldContext, node3.Position, flags))
			{
				result = BuildWorldPath(node2, node3, pathfindingContext, flags);
				break;
			}
			pathfindingContext.CurrentMovementRatio = node3.CurrentMovementRatio;
			// If the current tile is not stoppable, the loop below walks back to the last
			// stoppable tile and adds up the fractions of movement spent on the way. Once that sum
			// reaches 1 the unit cannot get any further without stopping, so expansion from here
			// is cut off at the check inside the neighbour loop.
			bool num = pathfindingService.IsTileStopable(node3.Position, pathfindingContext, flags);
			float num2 = 0f;
			if (!num && node3.Previous != null)
			{
				Node node4 = node3;
				Node node5 = node3.Previous;
				do
				{
					float transitionCost = pathfindingService.GetTransitionCost(node5.Position, node4.Position, pathfindingContext, flags);
					float maximumMovementPoints = pathfindingService.GetMaximumMovementPoints(node4.Position, pathfindingContext, flags);
					Diagnostics.Assert(maximumMovementPoints > 0f);
					num2 += transitionCost / maximumMovementPoints;
					node4 = node5;
					node5 = node4.Previous;
				}
				while (node4 != null && node5 != null && !pathfindingService.IsTileStopable(node4.Position, pathfindingContext, flags));
			}
			float num3 = node3.CurrentMovementRatio;
			int num4 = node3.Position.Row % 2;
			for (int k = 0; k < 6; k++)
			{
				int[] array = WorldPosition.NeighborOffsets[num4][k];
				WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(node3.Position.Row + array[0], node3.Position.Column + array[1]), world.WorldParameters);
				if (!validPosition.IsValid)
				{
					continue;
				}
				Node node6 = astar[validPosition.Row, validPosition.Column];
				if (node6.PathfindingRequestId == pathfindingRequestId && node6.State == Node.NodeEvaluationState.Close)
				{
					continue;
				}
				if (pathfindingWorldContext != null && !pathfindingWorldContext.SearchArea.Contains(validPosition, world.WorldParameters))
				{
					continue;
				}
				float transitionCost2 = pathfindingService.GetTransitionCost(node3.Position, validPosition, pathfindingContext, flags);
				if (float.IsPositiveInfinity(transitionCost2))
				{
					continue;
				}
				float maximumMovementPoints2 = pathfindingService.GetMaximumMovementPoints(validPosition, pathfindingContext, flags);
				if (maximumMovementPoints2 <= 0f)
				{
					continue;
				}
				// Costs are fractions of one turn's movement. For example, a transition cost of 2
				// against a maximum of 4 movement points costs 0.5.
				float num5 = transitionCost2 / maximumMovementPoints2;
				float num6 = num5;
				bool flag = pathfindingService.IsTileStopable(node6.Position, pathfindingContext, flags);
				num3 = node3.CurrentMovementRatio;
				// Entering a non-stoppable tile with no more than the remaining ratio also adds
				// that remaining ratio to the cost, charging the rest of the turn, and the next
				// ratio starts from a full 1. For example, with 0.3 left and a step costing 0.5,
				// the step costs 0.8 and the neighbour ends up with 1 - 0.5 = 0.5 left.
				if (!flag && pathfindingContext.CurrentMovementRatio <= num6)
				{
					num6 += pathfindingContext.CurrentMovementRatio;
					// This overwrites num3 for this neighbour only; it is reset for each neighbour.
					num3 = 1f;
				}
				if (!num && num2 >= 1f)
				{
					continue;
				}
				// A node stamped with an older request id still holds data from a previous search,
				// so it is reset before being compared. Without this, stale distances would block
				// valid relaxations.
				if (node6.PathfindingRequestId < pathfindingRequestId)
				{
					node6.CurrentMovementRatio = 0f;
					node6.Previous = null;
					node6.DistanceFromStart = float.PositiveInfinity;
					node6.Score = float.PositiveInfinity;
					node6.PathfindingRequestId = byte.MaxValue;
					node6.State = Node.NodeEvaluationState.None;
				}
				float num7 = node3.DistanceFromStart + num6;
				if (node6.State == Node.NodeEvaluationState.Open && !(num7 < node6.DistanceFromStart))
				{
					continue;
				}
				node6.State = Node.NodeEvaluationState.Open;
				node6.Previous = node3;
				node6.DistanceFromStart = num7;
				node6.CurrentMovementRatio = num3 - num5;
				bool flag2 = pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags);
				// Running out of movement on a stoppable tile means the unit waits there, so the
				// next turn starts with full movement. On a non-stoppable tile the ratio stays at
				// or below 0.
				if (node6.CurrentMovementRatio <= 0f)
				{
					if (flag2)
					{
						node6.CurrentMovementRatio = 1f;
					}
				}
				node6.Score = node6.DistanceFromStart;
				node6.PathfindingRequestId = pathfindingRequestId;
				openSet.Add(node6);
			}
		}
		return result;
	}

	/// <summary>
	/// Floods outward from start and appends every closed tile that satisfies validPredicate to
	/// validPositions, which must not be null. Unlike the path searches, it does not charge the
	/// rest of the turn for entering non-stoppable tiles.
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
		Node node2 = astar[start.Row, start.Column];
		node2.CurrentMovementRatio = ((!(pathfindingContext.CurrentMovementRatio > 0f)) ? 1f : pathfindingContext.CurrentMovementRatio);
		node2.DistanceFromStart = 0f;
		node2.Previous = null;
		node2.PathfindingRequestId = pathfindingRequestId;
		node2.Score = node2.DistanceFromStart;
		node2.State = Node.NodeEvaluationState.Open;
		openSet.Add(node2);
		while (openSet.Count > 0)
		{
			Node node3 = openSet.Remove();
			if (node3.State != Node.NodeEvaluationState.Close)
			{
				node3.State = Node.NodeEvaluationState.Close;
				if (validPredicate(start, WorldPosition.Invalid, pathfindingContext, pathfindingWorldContext, node3.Position, flags))
				{
					validPositions.Add(node3.Position);
				}
				// A tile reached with no movement left is still tested by the predicate but is not
				// expanded.
				if (node3.CurrentMovementRatio <= 0f)
				{
					continue;
				}
				pathfindingContext.CurrentMovementRatio = node3.CurrentMovementRatio;
				bool num = pathfindingService.IsTileStopable(node3.Position, pathfindingContext, flags);
				float num2 = 0f;
				if (!num && node3.Previous != null)
				{
					Node node4 = node3;
					Node node5 = node3.Previous;
					do
					{
						float transitionCost = pathfindingService.GetTransitionCost(node5.Position, node4.Position, pathfindingContext, flags);
						float maximumMovementPoints = pathfindingService.GetMaximumMovementPoints(node4.Position, pathfindingContext, flags);
						Diagnostics.Assert(maximumMovementPoints > 0f);
						num2 += transitionCost / maximumMovementPoints;
						node4 = node5;
						node5 = node4.Previous;
					}
					while (node4 != null && node5 != null && !pathfindingService.IsTileStopable(node4.Position, pathfindingContext, flags));
				}
				if (!num && num2 >= 1f)
				{
					continue;
				}
				float num3 = node3.CurrentMovementRatio;
				int num4 = node3.Position.Row % 2;
				for (int k = 0; k < 6; k++)
				{
					int[] array = WorldPosition.NeighborOffsets[num4][k];
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(node3.Position.Row + array[0], node3.Position.Column + array[1]), world.WorldParameters);
					if (!validPosition.IsValid)
					{
						continue;
					}
					Node node6 = astar[validPosition.Row, validPosition.Column];
					if (node6.PathfindingRequestId == pathfindingRequestId && node6.State == Node.NodeEvaluationState.Close)
					{
						continue;
					}
					if (pathfindingWorldContext != null && !pathfindingWorldContext.SearchArea.Contains(validPosition, world.WorldParameters))
					{
						continue;
					}
					float transitionCost2 = pathfindingService.GetTransitionCost(node3.Position, validPosition, pathfindingContext, flags);
					if (!float.IsPositiveInfinity(transitionCost2))
					{
						float maximumMovementPoints2 = pathfindingService.GetMaximumMovementPoints(validPosition, pathfindingContext, flags);
						if (maximumMovementPoints2 > 0f)
						{
							float num5 = transitionCost2 / maximumMovementPoints2;
							float num6 = num5;
							if (node6.PathfindingRequestId < pathfindingRequestId)
							{
								node6.Previous = null;
								node6.DistanceFromStart = float.PositiveInfinity;
								node6.Score = float.PositiveInfinity;
								node6.PathfindingRequestId = 255;
								node6.State = Node.NodeEvaluationState.None;
							}
							float num7 = node3.DistanceFromStart + num6;
							if (node6.State != Node.NodeEvaluationState.Open || !(num7 >= node6.DistanceFromStart))
							{
								node6.State = Node.NodeEvaluationState.Open;
								node6.Previous = node3;
								node6.DistanceFromStart = num7;
								node6.CurrentMovementRatio = num3 - num5;
								bool flag = pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags);
								// A neighbour with no movement left is only queued when the unit
								// can stop there, yet its State and Previous have already been set
								// to Open.
								if (!(node6.CurrentMovementRatio <= 0f) || flag)
								{
									node6.Score = node6.DistanceFromStart;
									node6.PathfindingRequestId = pathfindingRequestId;
									openSet.Add(node6);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Succeeds on the goal tile itself when the goal is stoppable. Otherwise it succeeds on any
	/// stoppable tile next to the goal that has a finite transition into it, with units, districts,
	/// POIs, sieges and diplomacy ignored, so an occupied goal can still be approached.
	/// </summary>
	public bool DefaultStopPredicate(WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext, PathfindingWorldContext pathfindingWorldContext, WorldPosition evaluatedPosition, PathfindingFlags flags)
	{
		bool flag = pathfindingService.IsTileStopable(goal, pathfindingContext, flags, pathfindingWorldContext);
		if (flag && evaluatedPosition.Row == goal.Row && evaluatedPosition.Column == goal.Column)
		{
			return true;
		}
		if (!flag && !float.IsPositiveInfinity(pathfindingService.GetTransitionCost(evaluatedPosition, goal, pathfindingContext, flags | PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges | PathfindingFlags.IgnoreDiplomacy, pathfindingWorldContext)) && pathfindingService.IsTileStopable(evaluatedPosition, pathfindingContext, flags, pathfindingWorldContext))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A* search from start to goal. When stopPredicate is null, DefaultStopPredicate is used.
	/// Returns null if no path is found or if the path would have fewer than two tiles.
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
		Node node2 = astar[start.Row, start.Column];
		node2.CurrentMovementRatio = ((!(pathfindingContext.CurrentMovementRatio > 0f)) ? 1f : pathfindingContext.CurrentMovementRatio);
		node2.DistanceFromStart = 0f;
		node2.Previous = null;
		node2.PathfindingRequestId = pathfindingRequestId;
		node2.Score = node2.DistanceFromStart + Heuristic(start, goal, pathfindingContext);
		node2.State = Node.NodeEvaluationState.Open;
		openSet.Add(node2);
		PathfindingResult result = null;
		while (openSet.Count > 0)
		{
			Node node3 = openSet.Remove();
			if (node3.State == Node.NodeEvaluationState.Close)
			{
				continue;
			}
			node3.State = Node.NodeEvaluationState.Close;
			if (stopPredicate(start, goal, pathfindingContext, worldContext, node3.Position, flags))
			{
				result = BuildWorldPath(node2, node3, pathfindingContext, flags);
				break;
			}
			pathfindingContext.CurrentMovementRatio = node3.CurrentMovementRatio;
			bool num = pathfindingService.IsTileStopable(node3.Position, pathfindingContext, flags, worldContext);
			float num2 = 0f;
			if (!num && node3.Previous != null)
			{
				Node node4 = node3;
				Node node5 = node3.Previous;
				do
				{
					float transitionCost = pathfindingService.GetTransitionCost(node5.Position, node4.Position, pathfindingContext, flags, worldContext);
					float maximumMovementPoints = pathfindingService.GetMaximumMovementPoints(node4.Position, pathfindingContext, flags);
					Diagnostics.Assert(maximumMovementPoints > 0f);
					num2 += transitionCost / maximumMovementPoints;
					node4 = node5;
					node5 = node4.Previous;
				}
				while (node4 != null && node5 != null && !pathfindingService.IsTileStopable(node4.Position, pathfindingContext, flags, worldContext));
			}
			float num3 = node3.CurrentMovementRatio;
			int num4 = node3.Position.Row % 2;
			for (int k = 0; k < 6; k++)
			{
				int[] array = WorldPosition.NeighborOffsets[num4][k];
				WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(node3.Position.Row + array[0], node3.Position.Column + array[1]), world.WorldParameters);
				if (!validPosition.IsValid)
				{
					continue;
				}
				Node node6 = astar[validPosition.Row, validPosition.Column];
				if (node6.PathfindingRequestId == pathfindingRequestId && node6.State == Node.NodeEvaluationState.Close)
				{
					continue;
				}
				// Unlike FindLocation, this search also allows a context whose SearchArea is null.
				if (worldContext != null && worldContext.SearchArea != null && !worldContext.SearchArea.Contains(validPosition, world.WorldParameters))
				{
					continue;
				}
				float transitionCost2 = pathfindingService.GetTransitionCost(node3.Position, validPosition, pathfindingContext, flags, worldContext);
				if (float.IsPositiveInfinity(transitionCost2))
				{
					continue;
				}
				float maximumMovementPoints2 = pathfindingService.GetMaximumMovementPoints(validPosition, pathfindingContext, flags);
				if (maximumMovementPoints2 <= 0f)
				{
					continue;
				}
				float num5 = transitionCost2 / maximumMovementPoints2;
				float num6 = num5;
				bool flag = pathfindingService.IsTileStopable(node6.Position, pathfindingContext, flags, worldContext);
				num3 = node3.CurrentMovementRatio;
				if (!flag && pathfindingContext.CurrentMovementRatio <= num6)
				{
					num6 += pathfindingContext.CurrentMovementRatio;
					num3 = 1f;
				}
				if (!num && num2 >= 1f)
				{
					continue;
				}
				if (node6.PathfindingRequestId < pathfindingRequestId)
				{
					node6.CurrentMovementRatio = 0f;
					node6.Previous = null;
					node6.DistanceFromStart = float.PositiveInfinity;
					node6.Score = float.PositiveInfinity;
					node6.PathfindingRequestId = byte.MaxValue;
					node6.State = Node.NodeEvaluationState.None;
				}
				float num7 = node3.DistanceFromStart + num6;
				if (node6.State == Node.NodeEvaluationState.Open && !(num7 < node6.DistanceFromStart))
				{
					continue;
				}
				node6.State = Node.NodeEvaluationState.Open;
				node6.Previous = node3;
				node6.DistanceFromStart = num7;
				node6.CurrentMovementRatio = num3 - num5;
				bool flag2 = pathfindingService.IsTileStopable(validPosition, pathfindingContext, flags, worldContext);
				if (node6.CurrentMovementRatio <= 0f && flag2)
				{
					node6.CurrentMovementRatio = 1f;
				}
				// The score adds the heuristic estimate, so tiles nearer the goal come out of the
				// heap first.
				node6.Score = node6.DistanceFromStart + Heuristic(node6.Position, goal, pathfindingContext);
				node6.PathfindingRequestId = pathfindingRequestId;
				openSet.Add(node6);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the connected-region index of the tile: 0 for a tile that is not passable on ground,
	/// 1 and up for a region, or 255 for a tile never visited. Throws on an invalid position.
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

	public void Load()
	{
		Diagnostics.Assert(world != null);
		astar = new Node[world.WorldParameters.Rows, world.WorldParameters.Columns];
		short num = 0;
		while (num < world.WorldParameters.Rows)
		{
			short num2 = 0;
			while (num2 < world.WorldParameters.Columns)
			{
				astar[num, num2] = new Node(new WorldPosition(num, num2));
				num2 = (short)(num2 + 1);
			}
			num = (short)(num + 1);
		}
		UpdateGraphConnectivity();
	}

	/// <summary>
	/// Walks the Previous links from the goal back to startNode. Returns null if the chain breaks
	/// or if the goal is the start, since a single-tile path is not a move.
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
	/// Estimates the remaining cost in turn fractions. Greedy mode scales the hex distance by 0.75
	/// and divides by the smaller non-zero movement maximum, which favours speed over optimality.
	/// Otherwise distance times minimumTransitionCost is divided by the larger maximum, so the
	/// estimate stays low.
	/// </summary>
	private float Heuristic(WorldPosition startPosition, WorldPosition goalPosition, PathfindingContext pathfindingContext)
	{
		if (pathfindingContext.Greedy)
		{
			float num = pathfindingContext.MaximumMovementPointsOnLand;
			// If both maxima are 0, num stays 0 and the division gives infinity.
			if (pathfindingContext.MaximumMovementPointsOnLand == 0f)
			{
				num = pathfindingContext.MaximumMovementPointsOnWater;
			}
			else if (pathfindingContext.MaximumMovementPointsOnWater != 0f)
			{
				num = Math.Min(pathfindingContext.MaximumMovementPointsOnLand, pathfindingContext.MaximumMovementPointsOnWater);
			}
			float distance = WorldPosition.GetDistance(startPosition, goalPosition, world.WorldParameters.IsCyclicWorld, world.WorldParameters.Columns);
			distance *= 0.75f;
			return distance / num;
		}
		float num2 = Math.Max(pathfindingContext.MaximumMovementPointsOnLand, pathfindingContext.MaximumMovementPointsOnWater);
		float num3 = WorldPosition.GetDistance(startPosition, goalPosition, world.WorldParameters.IsCyclicWorld, world.WorldParameters.Columns) * minimumTransitionCost;
		return num3 / num2;
	}

	/// <summary>
	/// Labels tiles passable on ground by connected region using a breadth-first fill from each
	/// unvisited tile. Region numbers start at 1 and must stay below 255, since 255 means unvisited
	/// and 0 means blocked.
	/// </summary>
	private void UpdateGraphConnectivity()
	{
		Diagnostics.Assert(world != null);
		byte b = 1;
		WorldParameters worldParameters = world.WorldParameters;
		short rows = worldParameters.Rows;
		short columns = world.WorldParameters.Columns;
		int num = rows * columns;
		bool[] array = new bool[num];
		Queue<WorldPosition> queue = new Queue<WorldPosition>(num);
		groundCapacityConnectivityGraph = new byte[rows, columns];
		for (short num2 = 0; num2 < rows; num2 = (short)(num2 + 1))
		{
			for (short num3 = 0; num3 < columns; num3 = (short)(num3 + 1))
			{
				groundCapacityConnectivityGraph[num2, num3] = byte.MaxValue;
				array[num2 * columns + num3] = false;
			}
		}
		int num4 = 0;
		while (num4 < num)
		{
			int num5 = num4 / columns;
			int num6 = num4 % columns;
			WorldPosition item = new WorldPosition(num5, num6);
			num4++;
			queue.Enqueue(item);
			bool flag = false;
			while (queue.Count > 0)
			{
				item = queue.Dequeue();
				array[item.Row * columns + item.Column] = true;
				if (pathfindingService.IsTilePassable(item, PathfindingMovementCapacity.Ground, PathfindingFlags.None))
				{
					flag = true;
					groundCapacityConnectivityGraph[item.Row, item.Column] = b;
				}
				else
				{
					groundCapacityConnectivityGraph[item.Row, item.Column] = 0;
					// A blocked tile ends the fill at once. This happens only when it is the seed,
					// because blocked neighbours are never queued, their ground transition cost
					// being infinite.
					break;
				}
				int num7 = item.Row % 2;
				for (int i = 0; i < 6; i++)
				{
					int[] array2 = WorldPosition.NeighborOffsets[num7][i];
					WorldPosition validPosition = WorldPosition.GetValidPosition(new WorldPosition(item.Row + array2[0], item.Column + array2[1]), world.WorldParameters);
					if (!validPosition.IsValid)
					{
						continue;
					}
					float transitionCost = pathfindingService.GetTransitionCost(item, validPosition, PathfindingMovementCapacity.Ground, PathfindingFlags.None);
					if (float.IsPositiveInfinity(transitionCost))
					{
						continue;
					}
					// A tile that is already labelled is not queued again. The scan of the queue
					// below also keeps a tile from being queued twice while it waits.
					if (groundCapacityConnectivityGraph[validPosition.Row, validPosition.Column] != byte.MaxValue)
					{
						continue;
					}
					bool flag2 = false;
					foreach (WorldPosition item2 in queue)
					{
						if (item2 == validPosition)
						{
							flag2 = true;
							break;
						}
					}
					if (!flag2)
					{
						queue.Enqueue(validPosition);
					}
				}
			}
			// The region number advances only if this fill labelled at least one passable tile.
			if (flag)
			{
				b = (byte)(b + 1);
				Diagnostics.Assert(b < 255);
			}
			// Skips tiles that earlier fills already visited so they are not used as seeds again.
			while (num4 < array.Length && array[num4])
			{
				num4++;
			}
		}
	}
}
