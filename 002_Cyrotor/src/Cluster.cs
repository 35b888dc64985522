/*
 * A rectangular block of map tiles that serves as one node region of a hierarchical pathfinding
 * grid at a given level. The constructor derives the block's tile origin from its grid row, column
 * and size and clips its rectangle to the world edges. ComputeClusterGates splits the border into
 * passable runs, one set per movement capacity. ComputeClusterContactAreas then pairs each gate
 * with adjacent, same-capacity gates of neighbouring clusters at the same level, so the
 * neighbours' gates must already exist when it runs. Path lengths inside the cluster are delegated
 * back to the owning HierarchicalPathfindingAStar.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Utilities.Maps;
using System.Collections.Generic;
using System.Linq;

[Diagnostics.Tag("Pathfinding")]

public class Cluster
{
    private HierarchicalPathfindingAStar hierarchicalPathfinding;
    /// <summary>
    /// Border runs built by ComputeClusterGates; neighbouring clusters read this list directly when
    /// matching gates.
    /// </summary>
    private List<ClusterGate> clusterGates;
    private IPathfindingService pathfindingService;

    /// <summary>
    /// row and col are cluster-grid indices, not tile coordinates; size is the side length in
    /// tiles.
    /// </summary>
    public Cluster(World world, HierarchicalPathfindingAStar hierarchicalPathfinding, short row, short col, short size, byte level)
    {
        this.hierarchicalPathfinding = hierarchicalPathfinding;
        this.World = world;
        this.pathfindingService = Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
        this.Row = row;
        this.Column = col;
        this.WorldPosition = new WorldPosition((short)(row * size), (short)(col * size));
        this.Size = size;
        this.ClusterContactAreas = new List<ClusterContactArea>();
        this.clusterGates = new List<ClusterGate>();
        this.Nodes = new List<PathFindingNode>();
        this.Level = level;
        // Each bound is clamped to the last world row or column, so edge clusters shrink. Example:
        // row 2, col 3, size 10 in a 25 by 40 world gives origin (20,30), rows 20 to 24 and
        // columns 30 to 39.
        short minRow = (short)Math.Min(this.WorldPosition.Row, world.WorldParameters.Rows - 1);
        short maxRow = (short)Math.Min(this.WorldPosition.Row + this.Size - 1, world.WorldParameters.Rows - 1);
        short minColumn = (short)Math.Min(this.WorldPosition.Column, world.WorldParameters.Columns - 1);
        short maxColumn = (short)Math.Min(this.WorldPosition.Column + this.Size - 1, world.WorldParameters.Columns - 1);
        // The rectangle is built from the bottom-left (maxRow, minColumn) and top-right (minRow,
        // maxColumn) tiles.
        WorldPosition upperCorner = new WorldPosition(minRow, maxColumn);
        WorldPosition lowerCorner = new WorldPosition(maxRow, minColumn);
        this.ClusterWorldRect = new WorldRect(lowerCorner, upperCorner, world.WorldParameters);
    }

    /// <summary>
    /// Finalization runs the same cleanup as Dispose because the disposing flag is ignored.
    /// </summary>
    ~Cluster()
    {
        this.Dispose(false);
    }

    public World World
    {
        get;
        private set;
    }

    public WorldRect ClusterWorldRect
    {
        get;
        private set;
    }

    public short Column
    {
        get;
        private set;
    }

    public List<ClusterContactArea> ClusterContactAreas
    {
        get;
        private set;
    }

    public byte Level
    {
        get;
        private set;
    }

    public List<PathFindingNode> Nodes
    {
        get;
        private set;
    }

    public short Row
    {
        get;
        private set;
    }

    public short Size
    {
        get;
        private set;
    }

    public WorldPosition WorldPosition
    {
        get;
        private set;
    }

    /// <summary>
    /// Pairs are added without clearing first, so calling this twice appends duplicates unless
    /// ClearEntrances runs in between.
    /// </summary>
    public void ComputeClusterContactAreas()
    {
        // The second tile of each transition pair lies outside this cluster; the cluster owning it
        // at the same level is a neighbour, recorded once however many transitions lead to it.
        List<WorldPosition[]> transitions = this.ClusterWorldRect.GetTransitions(this.World.WorldParameters);
        List<Cluster> neighbourClusters = new List<Cluster>();
        for (int i = 0; i < transitions.Count; i++)
        {
            Cluster foundCluster = this.hierarchicalPathfinding.FindCluster(transitions[i][1], this.Level);
            if (!neighbourClusters.Contains(foundCluster))
            {
                neighbourClusters.Add(foundCluster);
            }
        }
        // Only gates of equal movement capacity that touch across the border form a contact area,
        // and each matching pair produces its own area.
        foreach (ClusterGate inputGate in this.clusterGates)
        {
            for (int i = 0; i < neighbourClusters.Count; i++)
            {
                Cluster cluster = neighbourClusters[i];
                foreach (ClusterGate matchingGate in from neighbourGate in cluster.clusterGates
                                                where neighbourGate.MovementCapacity == inputGate.MovementCapacity && neighbourGate.IsAdjacent(inputGate, this.World.WorldParameters)
                                                select neighbourGate)
                {
                    ClusterContactArea clusterContactArea = new ClusterContactArea(this.World, inputGate, matchingGate);
                    this.ClusterContactAreas.Add(clusterContactArea);
                }
            }
        }
    }

    /// <summary>
    /// For each capacity the border tiles are walked in order, grouping consecutive tiles into
    /// gates. Example: tiles A, B, C, D with an infinite B-to-C step and C passable give gates
    /// {A,B} and {C,D}.
    /// </summary>
    public void ComputeClusterGates(PathfindingMovementCapacity[] movementCapacities)
    {
        WorldPosition[] borderTiles = this.ClusterWorldRect.GetBorderTiles(this.World.WorldParameters);
        Diagnostics.Assert(borderTiles.Length > 0);
        for (int i = 0; i < movementCapacities.Length; i++)
        {
            ClusterGate clusterGate = new ClusterGate(this, movementCapacities[i]);
            for (int j = 0; j < borderTiles.Length; j++)
            {
                // An empty gate opens only on a passable tile; impassable tiles are skipped until
                // one is found.
                if (clusterGate.Tiles.Count == 0)
                {
                    if (this.pathfindingService.IsTilePassable(borderTiles[j], movementCapacities[i], default(PathfindingFlags)))
                    {
                        clusterGate.AddTile(borderTiles[j]);
                    }
                }
                else
                {
                    // An infinite step from the previous border tile closes the current gate, and
                    // a new one begins at this tile if it is passable.
                    if (float.IsInfinity(this.pathfindingService.GetTransitionCost(borderTiles[j], borderTiles[j - 1], movementCapacities[i], default(PathfindingFlags))))
                    {
                        this.clusterGates.Add(clusterGate);
                        clusterGate = new ClusterGate(this, movementCapacities[i]);
                        if (this.pathfindingService.IsTilePassable(borderTiles[j], movementCapacities[i], default(PathfindingFlags)))
                        {
                            clusterGate.AddTile(borderTiles[j]);
                        }
                    }
                    else
                    {
                        clusterGate.AddTile(borderTiles[j]);
                    }
                }
            }
            // The run still open when the border ends is kept only if it holds tiles, so no stored
            // gate is ever empty.
            if (clusterGate.Tiles.Count > 0)
            {
                this.clusterGates.Add(clusterGate);
            }
        }
    }

    /// <summary>
    /// Clears both the gates and the contact areas built from them, which must be recomputed
    /// together.
    /// </summary>
    public void ClearEntrances()
    {
        this.ClusterContactAreas.Clear();
        this.clusterGates.Clear();
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Runs a search limited to this cluster with a context carrying a zero GUID and the single
    /// given capacity, returning the path cost.
    /// </summary>
    public float GetPathLengthInCluster(PathFindingNode start, PathFindingNode goal, PathfindingMovementCapacity movementCapacities)
    {
        Diagnostics.Assert(start.Position.IsValid, "Invalid start position {0}.", new object[]
		{
			start.Position
		});
        Diagnostics.Assert(goal.Position.IsValid, "Invalid goal position {0}.", new object[]
		{
			goal.Position
		});
        PathfindingContext accessor = new PathfindingContext(GameEntityGUID.Zero, null, movementCapacities);
        PathfindingResult pathfindingResult = this.hierarchicalPathfinding.FindPathInCluster(this, start, goal, accessor);
        if (pathfindingResult != null)
        {
            return pathfindingResult.GetCost();
        }
        // Positive infinity marks "no path inside this cluster".
        return float.PositiveInfinity;
    }

    public bool IsClusterAdjacent(Cluster cluster)
    {
        return this.ClusterWorldRect.IsAdjacent(cluster.ClusterWorldRect, this.World.WorldParameters);
    }

    public bool IsInCluster(WorldPosition position)
    {
        return this.ClusterWorldRect.Contains(position, this.World.WorldParameters);
    }

    /// <summary>
    /// True only for a strictly lower-level cluster whose whole rectangle lies inside this one; a
    /// cluster never contains itself or a peer.
    /// </summary>
    public bool IsInCluster(Cluster cluster)
    {
        return cluster.Level < this.Level && this.ClusterWorldRect.Contains(cluster.ClusterWorldRect, this.World.WorldParameters);
    }

    /// <summary>
    /// The disposing flag is not consulted, so an explicit Dispose and the finalizer perform
    /// identical steps.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        this.World = null;
        this.ClearEntrances();
        this.Nodes.Clear();
        this.hierarchicalPathfinding = null;
        this.pathfindingService = null;
    }
}
