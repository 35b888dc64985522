/*
 * Runs A* either directly on tiles through the wrapped PathfindingAStar or over an abstract graph
 * of gate nodes organised in levels of clusters. Load must run before any abstract search. It
 * builds the low-level abstraction, its contact areas and the graph, then stacks each higher
 * abstraction on the one below, and only then sets initialized. An abstract search temporarily
 * inserts start and goal as nodes linked to the border nodes of their clusters on every level,
 * searches, then removes them. The open and closed lists are static, so every instance shares them
 * and one search must end before the next starts.
 */
using Cyrotor;
using System;
using System.Collections.Generic;

[Diagnostics.Tag("Pathfinding")]
public class HierarchicalPathfindingAStar
{
    /// <summary>
    /// Tile-level search used for plain requests and for clusters at level 0.
    /// </summary>
    PathfindingAStar astar;

    PathFindingGraph graph;

    World world;

    /// <summary>
    /// Set true only at the end of a successful Load, and cleared by Unload. FindAbstractPath
    /// returns null while it is false.
    /// </summary>
    bool initialized;

    /// <summary>
    /// Overwritten by the constructor, whose default is 0 levels.
    /// </summary>
    byte numberOfAbstractionLevel = 1;

    /// <summary>
    /// Passed to the low-level abstraction as its cluster size in tiles.
    /// </summary>
    short clusterWorldSize = 10;

    /// <summary>
    /// Passed to each higher abstraction when it is built from the level below.
    /// </summary>
    short clusterSize = 2;
    
    /// <summary>
    /// Indexed by level: entry 0 is the low-level abstraction and each later entry groups the
    /// clusters of the one before it.
    /// </summary>
    IWorldAbstraction[] worldAbstractions;

    public HierarchicalPathfindingAStar(World world, PathfindingAStar astar, byte numberOfAbstractionLevel = 0, short clusterWorldSize = 10, short clusterSize = 2)
    {
        if (world == null)
        {
            throw new ArgumentNullException("world");
        }
        if (astar == null)
        {
            throw new ArgumentNullException("astar");
        }
        if (numberOfAbstractionLevel < 0)
        {
            throw new ArgumentOutOfRangeException("numberOfAbstractionLevel", "The number of abstraction level need to be positive or null.");
        }
        // Sizes of 1 or less are rejected. The same rule holds for clusterSize below.
        if (clusterWorldSize <= 1)
        {
            throw new ArgumentOutOfRangeException("clusterWorldSize", "The cluster world size need to be greater than 1.");
        }
        if (clusterSize <= 1)
        {
            throw new ArgumentOutOfRangeException("clusterSize", "The cluster size need to be greater than 1.");
        }

        // The constructor only stores settings, and nothing is built until Load.
        this.initialized = false;
        this.astar = astar;
        this.clusterWorldSize = clusterWorldSize;
        this.clusterSize = clusterSize;
        this.numberOfAbstractionLevel = numberOfAbstractionLevel;
        this.world = world;
    }

    //# PROPERTIES ############################################
    #region PROPERTIES

    public PathFindingGraph Graph
    {
        get
        {
            return graph;
        }
    }

    #endregion
    //# BUSINESS METHODS ######################################
    #region BUSINESS METHODS

    /// <summary>
    /// Plain A* findpath.
    /// </summary>
    public PathfindingResult FindPath(WorldRect searchZone, WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext)
    {                
        // The search zone is wrapped in a PathfindingWorldContext, so the tile search is confined
        // to that rectangle.
        return astar.FindPath(start, goal, pathfindingContext, null, new PathfindingWorldContext(searchZone, null));
    }

    /// <summary>
    /// Hierarchical A* findpath.
    /// </summary>
    public PathfindingResult FindAbstractPath(WorldRect searchZone, WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext)
    {
        // Returns null before Load, after Unload, when Load failed, or when it ran with zero
        // levels.
        if (!this.initialized)
        {
            return null;
        }
        
        // Index of the top level: with 3 levels this is 2. Because zero levels never sets
        // initialized, the byte subtraction here cannot wrap.
        byte numberOfLevels = (byte) (this.numberOfAbstractionLevel - 1);
        
        List<PathFindingNode> startClusterNodes = this.worldAbstractions[numberOfLevels].GetClusterFromWorldPosition(start).Nodes;
        // Looks for an existing gate node on the start tile in the top-level cluster, matching by
        // row and column.
        PathFindingNode startNode = startClusterNodes.Find(node => node.Position.Row == start.Row && node.Position.Column == start.Column);

        List<PathFindingNode> goalClusterNodes = this.worldAbstractions[numberOfLevels].GetClusterFromWorldPosition(goal).Nodes;
        PathFindingNode goalNode = goalClusterNodes.Find(node => node.Position.Row == goal.Row && node.Position.Column == goal.Column);
        
        bool startInserted = false;
        // A tile that is not already a gate node gets a temporary level-0 node wired into every
        // level. The flags record which nodes to take out afterwards.
        if (startNode == null)
        {
            startNode = new PathFindingNode(0, start);
            InsertNode(startNode, numberOfLevels, pathfindingContext);
            startInserted = true;
        }
        bool goalInserted = false;
        if (goalNode == null)
        {
            goalNode = new PathFindingNode(0, goal);
            InsertNode(goalNode, numberOfLevels, pathfindingContext);
            goalInserted = true;
        }
        
        PathfindingResult result = FindAbstractPath(searchZone, startNode, goalNode, numberOfLevels, pathfindingContext);

        // Removing the temporary nodes and their incoming edges returns the graph to its built
        // state, so later searches see no leftover links.
        if (startInserted)
        {
            RemoveNode(startNode, numberOfLevels);
        }
        if (goalInserted)
        {
            RemoveNode(goalNode, numberOfLevels);
        }

        return result;
    }

    /// <summary>
    /// Find a cluster with given position at a given level.
    /// </summary>
    public Cluster FindCluster(WorldPosition position, byte level)
    {
        // Level must be below the number of built abstractions, or the array index fails.
        Diagnostics.Assert(position.IsValid, "Position is not valid {0}.", position);
        return worldAbstractions[level].GetClusterFromWorldPosition(position);
    }
    
    /// <summary>
    /// Find a two-gate path inside a cluster between start and goal node.
    /// </summary>
    public PathfindingResult FindPathInCluster(Cluster cluster, PathFindingNode startNode, PathFindingNode goalNode, PathfindingContext pathfindingContext)
    {                
        // A level-0 cluster is searched tile by tile within its rectangle. Higher clusters are
        // searched on the abstract graph one level lower, inside the same rectangle.
        if (cluster.Level == 0)
        {
            return FindPath
            (
                cluster.ClusterWorldRect,
                startNode.Position,
                goalNode.Position,
                pathfindingContext
            );
        }
        else
        {
            byte clusterLevel = (byte)(cluster.Level - 1);
            return FindAbstractPath
            (
                cluster.ClusterWorldRect,
                startNode,
                goalNode,
                clusterLevel,
                pathfindingContext
            );
        }
    }

    /// <summary>
    /// Find a two-gate path inside a cluster between start and goal position.
    /// </summary>
    public PathfindingResult FindPathInCluster(Cluster cluster, WorldPosition start, WorldPosition goal, PathfindingContext pathfindingContext)
    {
        if (cluster.Level == 0)
        {
            return FindPath
            (
                cluster.ClusterWorldRect,
                start,
                goal,
                pathfindingContext
            );
        }
        else 
        {
            // Unlike the public FindAbstractPath, this overload inserts no temporary nodes. Start
            // and goal must already be nodes at the level below, as the asserts require.
            byte clusterLevel = (byte)(cluster.Level - 1);
            List<PathFindingNode> startClusterNodes = this.worldAbstractions[clusterLevel].GetClusterFromWorldPosition(start).Nodes;
            PathFindingNode startNode = startClusterNodes.Find(node => node.Position.Row == start.Row && node.Position.Column == start.Column);

            List<PathFindingNode> goalClusterNodes = this.worldAbstractions[clusterLevel].GetClusterFromWorldPosition(goal).Nodes;
            PathFindingNode goalNode = goalClusterNodes.Find(node => node.Position.Row == goal.Row && node.Position.Column == goal.Column);

            Diagnostics.Assert(startNode != null);
            Diagnostics.Assert(goalNode != null);

            return FindAbstractPath
            (
                cluster.ClusterWorldRect,
                startNode,
                goalNode,
                clusterLevel,
                pathfindingContext
            );
        }
    }

    public void Load()
    {
        try
        {
            Diagnostics.Log("Pathfinding service start loading.");
            // Every value of the capacity enum is passed on, so edges are built separately for
            // each capacity.
            PathfindingMovementCapacity[] movementCapacities = (PathfindingMovementCapacity[])Enum.GetValues(typeof(PathfindingMovementCapacity));

            // With zero levels nothing is built and initialized stays false, so only plain
            // FindPath works.
            if (numberOfAbstractionLevel == 0)
            {
                return;
            }

            this.worldAbstractions = new IWorldAbstraction[numberOfAbstractionLevel];
    
            // Low level
            WorldLowLevelAbstraction lowLevel = new WorldLowLevelAbstraction(world, this, clusterWorldSize);
            this.worldAbstractions[0] = lowLevel;
            // Contact areas must exist before the graph, because the graph constructor reads them
            // to place gate nodes.
            lowLevel.ComputeClustersContactAreas(movementCapacities);
            this.graph = new PathFindingGraph(this.worldAbstractions[0] as WorldLowLevelAbstraction, movementCapacities);

            //High level
            for (byte i = 1; i < numberOfAbstractionLevel; i++)
            {    
                // Level i is built from level i - 1, then its contact areas are tagged with level
                // i and its clusters get intra edges of that level.
                this.worldAbstractions[i] = new WorldAbstraction(this.worldAbstractions[i - 1], clusterSize);
                graph.AddLevelToGraph(this.worldAbstractions[i] as WorldAbstraction, i, movementCapacities);
            }

            this.initialized = true;
        }
        catch (Exception e)
        {
            // The exception is logged, not rethrown. If it is thrown before the last step,
            // initialized stays false while fields set before the failure remain.
            Diagnostics.LogError("HierarchicalPathfinding.Load : Caught exception, " + e + ", " + e.Message);
        }
    }

    public void Unload()
    {
        // Disposes every abstraction built by Load, skipping empty slots.
        for (byte i = 0; worldAbstractions != null && i < worldAbstractions.Length; i++)
        {
            if (worldAbstractions[i] != null)
            {
                worldAbstractions[i].Dispose();
            }
        }
        worldAbstractions = new IWorldAbstraction[0];
        graph = null;
        astar = null;
        // The open and closed lists are static, so clearing them here also clears them for every
        // other instance.
        closedSet.Clear();
        openSet.Clear();
        world = null;
        initialized = false;
    }

    /// <summary>
    /// Shared by every instance. Reset clears them at the start of each abstract search.
    /// </summary>
    private static List<PathFindingNode> closedSet = new List<PathFindingNode>();
    private static List<PathFindingNode> openSet = new List<PathFindingNode>();

    /// <summary>
    /// Linear scan for the lowest Score. Ties keep the earliest entry, and an empty list gives
    /// null.
    /// </summary>
    private static PathFindingNode FindMin(List<PathFindingNode> openset)
    {
        PathFindingNode min = null;
        for (int i = 0; i < openset.Count; i++)
        {
            if (min == null || openset[i].Score < min.Score)
            {
                min = openset[i];
            }
        }
        return min;
    }

    /// <summary>
    /// Tile distance between the two positions, computed with the world's cyclic flag and column
    /// count.
    /// </summary>
    private float Heuristic(WorldPosition startNode, WorldPosition goalNode)
    {
        return WorldPosition.GetDistance(startNode, goalNode, world.WorldParameters.IsCyclicWorld, world.WorldParameters.Columns);
    }

    /// <summary>
    /// Connect the node to the border of the cluster.
    /// </summary>
    private void ConnectToBorder(PathFindingNode nodeToConnect, Cluster cluster, PathfindingContext pathfindingContext)
    {
        // Gives a temporary node edges to and from each node of the cluster that sits at the
        // cluster's level or above and shares a capacity with the context. Both directions use
        // path lengths inside the cluster, and a direction with infinite length gets no edge.
        List<PathFindingNode> clusterNodes = cluster.Nodes;
        for (int i = 0; i < clusterNodes.Count; i++)
        {
            PathFindingNode border = clusterNodes[i];
            if (border.Level < cluster.Level)
            {
                continue;
            }

            if ((pathfindingContext.MovementCapacities & border.MovementCapacities) == PathfindingMovementCapacity.None)
            {
                continue;
            }

            // Each direction is measured separately, because the path lengths may differ. The new
            // edges carry the cluster's level and the context's capacities.
            float dist = cluster.GetPathLengthInCluster(nodeToConnect, border, pathfindingContext.MovementCapacities);
            if (!float.IsPositiveInfinity(dist))
            {
                nodeToConnect.AddEdge(border, dist, PathFindingEdge.EdgeType.Intra, cluster.Level, pathfindingContext.MovementCapacities);
            }

            dist = cluster.GetPathLengthInCluster(border, nodeToConnect, pathfindingContext.MovementCapacities);
            if (!float.IsPositiveInfinity(dist))
            {
                border.AddEdge(nodeToConnect, dist, PathFindingEdge.EdgeType.Intra, cluster.Level, pathfindingContext.MovementCapacities);
            }
        }
    }

    /// <summary>
    /// Compute an abstract path
    /// </summary>
    PathfindingResult FindAbstractPath(WorldRect searchZone, PathFindingNode start, PathFindingNode goal, byte level, PathfindingContext pathfindingContext)
    {
        if (graph == null)
        {
            return null;
        }

        // Clears the A* state of every graph node and empties the shared lists before searching.
        Reset();
                
        start.DistanceFromStart = 0f;
        start.Score = start.DistanceFromStart + Heuristic(start.Position, goal.Position);
        openSet.Add(start);

        while (openSet.Count != 0)
        {
            PathFindingNode current = FindMin(openSet);

            if (current == null)
            {
                return null;
            }

            // The result is built from the start and goal nodes, so it relies on the Previous
            // links set during this search.
            if (current == goal)
            {
                return new PathfindingResult(this, start, goal, pathfindingContext);
            }

            openSet.Remove(current);
            closedSet.Add(current);

            for (int i = 0; i < current.Edges.Count; i++)
            {
                bool isOpenSetUpdated = false;

                PathFindingEdge edge = current.Edges[i];
                // Edges tagged above the search level are skipped, as are neighbours whose own
                // level is below it. This keeps the search on the graph of the requested level.
                if (edge.Level > level)
                {
                    continue;
                }

                // The edge's capacity must overlap the context's capacities. The check below
                // applies the same rule to the neighbour node.
                if ((pathfindingContext.MovementCapacities & current.Edges[i].MovementCapacity) == PathfindingMovementCapacity.None)
                { //can't use edge 
                    continue;
                }

                PathFindingNode neighbour = edge.Destination;
                if (neighbour.Level < level)
                {
                    continue;
                }

                if ((pathfindingContext.MovementCapacities & neighbour.MovementCapacities) == PathfindingMovementCapacity.None)
                {
                    continue;
                }

                // Nodes outside the search zone are never expanded, so a cluster-bounded search
                // stays inside its cluster rectangle.
                if (!searchZone.Contains(neighbour.Position, world.WorldParameters))
                {
                    continue;
                }

                // A closed node is never reopened, even if a cheaper route to it turns up later.
                if (closedSet.Contains(neighbour))
                {
                    continue;
                }

                float weight = current.Edges[i].Weigth;
                if (float.IsPositiveInfinity(weight))
                {
                    continue;
                }

                // Tentative distance through the current node. A node seen for the first time
                // always takes it, while a node already open takes it only when it is shorter.
                float startDistanceToNeighbour = current.DistanceFromStart + weight;
                if (!openSet.Contains(neighbour))
                {
                    openSet.Add(neighbour);
                    isOpenSetUpdated = true;
                }
                else if (startDistanceToNeighbour < neighbour.DistanceFromStart)
                {
                    isOpenSetUpdated = true;
                }
                else 
                {
                    isOpenSetUpdated = false;
                }

                // Example: with a current distance of 4, an edge weight of 2 and a heuristic of 3,
                // the neighbour stores distance 6 and score 9, with current as its predecessor.
                if (isOpenSetUpdated)
                {
                    neighbour.Previous = current;
                    neighbour.DistanceFromStart = startDistanceToNeighbour;
                    neighbour.Score = neighbour.DistanceFromStart + Heuristic(neighbour.Position, goal.Position);
                }
            }
        }

        // The open set ran empty without reaching the goal, so no path exists within the zone.
        return null;
    }

    private void InsertNode(PathFindingNode node, byte maximumLevel, PathfindingContext pathfindingContext)
    {
        // At each level from 0 to maximumLevel, the node is linked to the borders of the cluster
        // containing it and added to that cluster. It is also added to the graph list once per
        // level, which RemoveNode matches with one removal per level.
        for (byte level = 0; level <= maximumLevel; level++)
        {
            node.MovementCapacities = pathfindingContext.MovementCapacities;
            Cluster cluster = this.FindCluster(node.Position, level);
            this.ConnectToBorder(node, cluster, pathfindingContext);
            cluster.Nodes.Add(node);
            this.graph.Nodes.Add(node);
        }
        // The level is raised only after linking, so the search at maximumLevel does not skip this
        // node as being below its level.
        node.Level = maximumLevel;
    }   

    /// <summary>
    /// Remove the node.
    /// </summary>
    private void RemoveFromBorder(PathFindingNode nodeToRemove, Cluster cluster)
    {
        // Deletes every edge that points to the removed node from the cluster's nodes at or above
        // its level. The backward inner loop keeps RemoveAt from skipping entries.
        List<PathFindingNode> clusterNodes = cluster.Nodes;
        for (int i = 0; i < clusterNodes.Count; i++)
        {
            PathFindingNode border = clusterNodes[i];
            if (border.Level < cluster.Level)
            {
                continue;
            }

            for (int j = border.Edges.Count - 1; j >= 0; j--)
            {
                if (border.Edges[j].Destination == nodeToRemove)
                {
                    border.Edges.RemoveAt(j);
                }
            }
        }
    }

    private void RemoveNode(PathFindingNode node, byte maximumLevel)
    {
        for (byte level = 0; level <= maximumLevel; level++)
        {
            // Walks the same levels and clusters as InsertNode, undoing both the edges and the
            // list entries.
            Cluster cluster = this.FindCluster(node.Position, level);
            this.RemoveFromBorder(node, cluster);
            cluster.Nodes.Remove(node);
            this.graph.Nodes.Remove(node);
        }
    }

    void Reset()
    {
        // Must run before each search, because nodes keep their distance, score and predecessor
        // from the previous one.
        graph.ResetNodes();
        closedSet.Clear();
        openSet.Clear();
    }

    #endregion
}
