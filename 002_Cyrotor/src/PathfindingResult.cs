/*
 * Holds a route either as a ready list of tiles or as a chain of coarse transitions from a
 * hierarchical A* search. Transitions are turned into tiles lazily, one per Refine call, only when
 * a caller needs them. refinedPath is the resolved front of the route and path the unresolved
 * remainder that follows it. The full-path, length and control-point methods refine as far as they
 * need. ComputeControlPoints then simulates turn-by-turn movement over those tiles, using the
 * PathfindingContext as scratch space.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Game;

[Diagnostics.Tag("Pathfinding")]
public class PathfindingResult : IDisposable
{
    /// <summary>
    /// One coarse step at a hierarchy level. Type decides how Refine expands it, and GetCost adds
    /// Weigth while the step is still unrefined.
    /// </summary>
    private struct Transition
	{
        public WorldPosition Start;
        public WorldPosition End;
        public byte Level;
        public PathFindingEdge.EdgeType Type;
        public float Weigth;

        public Transition(WorldPosition start, WorldPosition end, byte level, PathFindingEdge.EdgeType edgeType, float weigth)
	    {
            this.Start = start;
            this.End = end;
		    this.Level = level;
            this.Type = edgeType;
            this.Weigth = weigth;
	    }
    }

    /// <summary>
    /// Remaining movement must exceed this for another step, so a float residue barely above zero
    /// does not buy a move.
    /// </summary>
    private const float epsilon = 0.0001f;

    /// <summary>
    /// Set only by the node-chain constructor. Tile-list results never reach Refine, because their
    /// path list starts empty.
    /// </summary>
    private HierarchicalPathfindingAStar hierarchicalPathfinding;
    private List<Transition> path;
    private IPathfindingService pathfindingService;
    /// <summary>
    /// Ends just before path[0].Start. That tile is added only when its transition is refined,
    /// which is why ComputeControlPoints refines on reaching the last tile.
    /// </summary>
    private List<WorldPosition> refinedPath;

    ~PathfindingResult()
    {
    }

    public int CompletPathLength
    {
        [DebuggerHidden]
        get
        {
            while (this.path.Count > 0)
            {
                this.Refine();
            }
            return this.refinedPath.Count;
        }
    }

    public WorldPosition Goal
    {
        [DebuggerHidden]
        get
        {
            // While transitions remain, the goal is taken from the end of the last transition;
            // once all are refined, the last tile holds the goal.
            if (this.path.Count > 0)
            {
                return this.path[this.path.Count - 1].End;
            }
            if (this.refinedPath.Count > 0)
            {
                return this.refinedPath[this.refinedPath.Count - 1];
            }
            Diagnostics.LogError("Can't find goal position");
            return new WorldPosition(-1, -1);
        }
    }

    public PathfindingContext PathfindingContext { get; private set; }

    public WorldPosition Start
    {
        [DebuggerHidden]
        get
        {
            // The resolved list is checked first because once refinement starts, path[0].Start is
            // no longer the route's start.
            if (this.refinedPath.Count > 0)
            {
                return this.refinedPath[0];
            }
            if (this.path.Count > 0)
            {
                return this.path[0].Start;
            }
            Diagnostics.LogError("Can't find start position");
            return new WorldPosition(-1, -1);
        }
    }

    public PathfindingFlags Flags { get; set; }

    /// <summary>
    /// Builds an already-resolved result. No transitions means no hierarchical search is ever
    /// needed.
    /// </summary>
    public PathfindingResult(WorldPosition[] path, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None)
    {
        if (pathfindingContextProvider == null)
        {
            throw new ArgumentNullException("pathfindingContextProvider");
        }
        if (path == null)
        {
            throw new ArgumentNullException("path");
        }
        if (path.Length <= 1)
        {
            throw new ArgumentException("Invalid path argument : the path must have 2 or more worldPosition to be a valid path.", "path");
        }

        this.PathfindingContext = pathfindingContextProvider.GenerateContext();
        this.path = new List<Transition>();
        this.refinedPath = new List<WorldPosition>();
        this.pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
        this.refinedPath.AddRange(path);
        this.Flags = flags;
    }

    /// <summary>
    /// BuildPath turns the A* node chain into transitions; no tiles are resolved here.
    /// </summary>
    public PathfindingResult(HierarchicalPathfindingAStar hierarchicalPathfinding, PathFindingNode startNode, PathFindingNode goalNode, IPathfindingContextProvider pathfindingContextProvider, PathfindingFlags flags = PathfindingFlags.None)
    {
        if (hierarchicalPathfinding == null)
        {
            throw new ArgumentNullException("hierarchicalPathfinding");
        }
        if (startNode == null)
        {
            throw new ArgumentNullException("startNode");
        }
        if (goalNode == null)
        {
            throw new ArgumentNullException("goalNode");
        }
        if (pathfindingContextProvider == null)
        {
            throw new ArgumentNullException("pathfindingContextProvider");
        }

        this.PathfindingContext = pathfindingContextProvider.GenerateContext();
        this.hierarchicalPathfinding = hierarchicalPathfinding;
        this.path = new List<Transition>();
        this.refinedPath = new List<WorldPosition>();

        this.pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
        this.BuildPath(startNode, goalNode);
        this.Flags = flags;
    }

    public void Dispose()
    {
    }

    public float GetCost()
    {
        if (this.refinedPath == null && this.path == null)
        {
            return 0f;
        }

        float cost = 0f;
        // Resolved tiles are priced pairwise by the service, and unrefined transitions add their
        // stored weight, so reading the cost forces no refinement. Example: tiles A,B,C plus one
        // transition of weight 4 give cost(A,B)+cost(B,C)+4.
        for (int i = 0; i < this.refinedPath.Count - 1; i++)
        {
            cost += this.pathfindingService.GetTransitionCost(this.refinedPath[i], this.refinedPath[i + 1], this.PathfindingContext);
        }
        for (int i = 0; i < this.path.Count; i++)
        {
            cost += this.path[i].Weigth;
        }
        return cost;
    }

    /// <summary>
    /// As an iterator, this refines on the first MoveNext rather than at the call, and later
    /// enumerations find nothing left to refine.
    /// </summary>
    public IEnumerable<WorldPosition> GetCompletePath()
    {
        while (this.path.Count > 0)
        {
            this.Refine();
        }
        for (int i = 0; i < this.refinedPath.Count; i++)
        {
            yield return this.refinedPath[i];
        }
    }

    public IEnumerable<WorldPosition> GetCompletePathReverse()
    {
        while (this.path.Count > 0)
        {
            this.Refine();
        }
        for (int i = this.refinedPath.Count - 1; i >= 0; i--)
        {
            yield return this.refinedPath[i];
        }
    }

    public void ComputeControlPoints(float currentMovementPointRatio, out WorldPosition[] worldPositions, PathfindingWorldContext worldContext = null)
    {
        ushort[] controlPoints;
        this.ComputeControlPoints(1, currentMovementPointRatio, out worldPositions, out controlPoints, worldContext);
    }

    /// <summary>
    /// Spends currentMovementPointRatio tile by tile and starts each new turn at ratio 1, for up to
    /// numberOfTurns turns. worldPositions gets the reachable tiles, indexed like refinedPath.
    /// controlPoints gets, for each turn, the index of the last stoppable tile reached.
    /// </summary>
    public void ComputeControlPoints(int numberOfTurns, float currentMovementPointRatio, out WorldPosition[] worldPositions, out ushort[] controlPoints, PathfindingWorldContext worldContext = null)
    {
        var controlPointsList = new List<ushort>();
        var worldPositionsList = new List<WorldPosition>();

        // The start tile goes first so that worldPositionsList[i] matches refinedPath[i]; the
        // rollback below relies on this.
        if (this.refinedPath.Count > 0)
        {
            worldPositionsList.Add(this.refinedPath[0]);
        }
        else if (this.path.Count > 0)
        {
            worldPositionsList.Add(this.path[0].Start);
        }
        else
        {
            Diagnostics.LogError("[Pathfinding] Pathfinding result is invalid.");
            worldPositions = worldPositionsList.ToArray();
            controlPoints = controlPointsList.ToArray();
            return;
        }

        int turnsNumber = 0;
        PathfindingContext.CurrentMovementRatio = currentMovementPointRatio;
        int tmpLastPosition = 0;
        int resolvedTileIndex = 0;
        float previousMovementRation = currentMovementPointRatio;

        while (turnsNumber < numberOfTurns)
        {
            // At the end of the resolved tiles, one more transition is refined and the step
            // retried; with none left the route is done.
            if (tmpLastPosition > this.refinedPath.Count - 1 || (tmpLastPosition == this.refinedPath.Count - 1 && this.path.Count > 0))
            {
                if (this.path.Count > 0)
                {
                    this.Refine();
                    continue;
                }
                else
                {
                    break;
                }
            }
            else if (tmpLastPosition == this.refinedPath.Count - 1)
            {
                // At the goal, a turn end is recorded only if arriving used up or overshot the
                // movement.
                if (PathfindingContext.CurrentMovementRatio <= 0f)
                {
                    controlPointsList.Add((ushort)tmpLastPosition);
                    turnsNumber++;
                }
                break;
            }

            var currentWorldPosition = this.refinedPath[tmpLastPosition];
            var nextWorldPosition = this.refinedPath[tmpLastPosition + 1];

            float cost = pathfindingService.GetTransitionCost(currentWorldPosition, nextWorldPosition, PathfindingContext, Flags, worldContext);
            float maxMovementPointCost = pathfindingService.GetMaximumMovementPoints(nextWorldPosition, PathfindingContext, Flags);
            // Spent movement is cost divided by the destination's maximum points. Example: cost 2
            // against 4 points spends 0.5 of a turn. A non-positive maximum makes the step
            // impossible.
            float movementPointsLost = maxMovementPointCost > 0 ? cost / maxMovementPointCost : float.PositiveInfinity;

            // Any leftover movement allows a step, even one that drives the ratio negative.
            // Example: from 0.5 with two steps of 0.3, the ratio goes to 0.2 and then to -0.1, and
            // the turn ends after the second step.
            if (PathfindingContext.CurrentMovementRatio > epsilon && !float.IsPositiveInfinity(movementPointsLost))
            {
                worldPositionsList.Add(nextWorldPosition);
                PathfindingContext.CurrentMovementRatio -= movementPointsLost;

                if (this.pathfindingService.IsTileStopable(nextWorldPosition, PathfindingContext, Flags, worldContext))
                {
                    resolvedTileIndex = tmpLastPosition + 1;
                    previousMovementRation = PathfindingContext.CurrentMovementRatio;
                }
                tmpLastPosition++;
            }
            else
            {
                // Out of movement or blocked, the turn ends at the last stoppable tile. Tiles
                // walked past it are dropped, and the next turn restarts there with full movement.
                controlPointsList.Add((ushort)resolvedTileIndex);
                turnsNumber++;
                PathfindingContext.CurrentMovementRatio = 1f;

                for (; tmpLastPosition > resolvedTileIndex; tmpLastPosition--)
                {
                    if (tmpLastPosition < worldPositionsList.Count)
                    {
                        worldPositionsList.RemoveAt(tmpLastPosition);
                    }
                }

                // If the walk arrived at the rollback tile with a full ratio already, a fresh turn
                // cannot get further, so the loop stops instead of repeating forever.
                if (previousMovementRation >= PathfindingContext.CurrentMovementRatio)
                {
                    break;
                }

                previousMovementRation = PathfindingContext.CurrentMovementRatio;
                Diagnostics.Assert(tmpLastPosition == resolvedTileIndex);
            }
        }

        worldPositions = worldPositionsList.ToArray();
        controlPoints = controlPointsList.ToArray();
        // The caller's starting ratio is put back so that later cost queries on this context do
        // not see the simulated value.
        PathfindingContext.CurrentMovementRatio = currentMovementPointRatio;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("Path: ");

        foreach (WorldPosition current in this.refinedPath)
        {
            builder.Append(current);
            builder.Append(",");
        }
        return builder.ToString();
    }

    /// <summary>
    /// Follows Previous links back from the goal and uses each predecessor's first edge into the
    /// following node. Each transition is inserted at the front, so path ends up ordered from start
    /// to goal. If the chain ends before startNode, an error is logged and the transitions found so
    /// far are kept. Equal start and goal nodes give an empty path.
    /// </summary>
    private void BuildPath(PathFindingNode startNode, PathFindingNode goalNode)
    {
        PathFindingNode previousGoal = goalNode;
        PathFindingNode currentNode = goalNode;

        while (currentNode != startNode)
        {
            if (currentNode.Previous != null)
            {
                currentNode = (currentNode.Previous as PathFindingNode);
                Diagnostics.Assert(currentNode != null);

                var edges = currentNode.Edges;
                for (int i = 0; i < edges.Count; i++)
                {
                    var edge = edges[i];
                    if (edge.Destination == previousGoal)
                    {
                        this.path.Insert(0, new Transition(currentNode.Position, previousGoal.Position, edge.Level, edge.Type, edge.Weigth));
                        break;
                    }
                }
                previousGoal = currentNode;
            }
            else
            {
                Diagnostics.LogError("Can't build the path.");
                return;
            }
        }
    }

    /// <summary>
    /// An inter transition appends only its start tile. An intra transition is searched inside its
    /// cluster, and all of the resulting tiles except the last are appended, because that last tile
    /// is where the next transition begins.
    /// </summary>
    private void Refine()
    {
        if (this.hierarchicalPathfinding == null)
        {
            throw new Exception("HPAStar is not initialized.");
        }
        if (this.path.Count == 0)
        {
            return;
        }
        var transition = this.path[0];

        if (transition.Type == PathFindingEdge.EdgeType.Intra)
        {
            Cluster cluster = this.hierarchicalPathfinding.FindCluster(transition.Start, this.path[0].Level);
            if (cluster == null)
            {
                Diagnostics.LogError("Can't find the cluster of the start position at level {0}.", this.path[0].Level);
                this.path.RemoveAt(0);
                return;
            }
            var result = this.hierarchicalPathfinding.FindPathInCluster(cluster, transition.Start, transition.End, this.PathfindingContext);
            // A result with transitions is still coarse, so it replaces the current one and is
            // refined on later calls.
            if (result.path.Count > 0)
            {
                this.path.RemoveAt(0);
                this.path.InsertRange(0, result.path);
                return;
            }
            for (int i = 0; i < result.refinedPath.Count - 1; i++)
            {
                this.refinedPath.Add(result.refinedPath[i]);
            }
        }
        else if (transition.Type == PathFindingEdge.EdgeType.Inter)
        {
            if (this.pathfindingService.GetTransitionCost(transition.Start, transition.End, this.PathfindingContext) == float.PositiveInfinity)
            {
                Diagnostics.LogError("The two positions of the Inter edge are not adjacent.");
            }

            this.refinedPath.Add(transition.Start);
        }

        // This is checked before the removal, so Count == 1 marks the final transition, whose End,
        // the goal, would otherwise never be added.
        if (this.path.Count == 1)
        {
            this.refinedPath.Add(transition.End);
        }

        this.path.RemoveAt(0);
    }
}
