/*
 * Builds level 0 of the pathfinding hierarchy: a grid of clusters laid directly over the world's
 * cells, each ClusterWorldSize cells per side. The constructor creates the clusters. Their gates
 * and contact areas exist only after ComputeClustersContactAreas is called with the movement
 * capacities to consider. WorldAbstraction builds higher levels from this one through the shared
 * IWorldAbstraction members.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using System;

[Tag("Pathfinding")]
public class WorldLowLevelAbstraction : IDisposable, IWorldAbstraction
{
    public HierarchicalPathfindingAStar HierarchicalPathfinding { get; private set; }

    public Cluster[,] Clusters { get; private set; }

    public World World { get; private set; }

    public byte Level { get; private set; }

    public short ClusterWorldSize { get; private set; }

    public WorldLowLevelAbstraction(World world, HierarchicalPathfindingAStar hierarchicalPathfinding, short clusterWorldSize)
    {
        this.HierarchicalPathfinding = hierarchicalPathfinding;
        this.World = world;

        this.ClusterWorldSize = clusterWorldSize;
        // Base level; each WorldAbstraction built above adds one.
        this.Level = 0;

        this.Clusters = null;
        this.CreateClusters();
    }

    ~WorldLowLevelAbstraction()
    {
        Dispose(false);
    }

    public void ComputeClustersContactAreas(PathfindingMovementCapacity[] movementCapacities)
    {
        if (this.Clusters == null)
        {
            Diagnostics.LogError("BuildEntrances : Error ! no clusters computed.");
            return;
        }

        // Separate passes ensure every cluster has cleared its entrances and recomputed its gates
        // before any cluster's contact areas are computed.
        foreach (Cluster cluster in this.Clusters)
        {
            cluster.ClearEntrances();
            cluster.ComputeClusterGates(movementCapacities);
        }

        foreach (Cluster cluster in this.Clusters)
        {
            cluster.ComputeClusterContactAreas();
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    public Cluster GetClusterFromWorldPosition(WorldPosition position)
    {
        int row = position.Row / this.ClusterWorldSize;
        int col = position.Column / this.ClusterWorldSize;

        // Bounds are asserted against both grid dimensions before indexing.
        Diagnostics.Assert(row >= 0 && row < this.Clusters.GetLength(0), "Wrong position {0}.", position);
        Diagnostics.Assert(col >= 0 && col < this.Clusters.GetLength(1), "Wrong position {0}.", position);

        return Clusters[row, col];
    }

    protected virtual void Dispose(bool disposing)
    {
        // Clusters are disposed whether or not disposing is set, then the grid is replaced with an
        // empty array so later enumeration finds nothing.
        foreach (Cluster cluster in this.Clusters)
        {
            cluster.Dispose();
        }

        this.Clusters = new Cluster[0, 0];
        this.HierarchicalPathfinding = null;
        this.World = null;
    }

    private void CreateClusters()
    {
        // Ceiling division: 100 rows at size 16 gives 6 full bands plus one partial, so 7 cluster
        // rows.
        int rows = this.World.WorldParameters.Rows / this.ClusterWorldSize;
        if (this.World.WorldParameters.Rows % this.ClusterWorldSize != 0)
        {
            rows++;
        }
        int columns = this.World.WorldParameters.Columns / this.ClusterWorldSize;
        if (this.World.WorldParameters.Columns % this.ClusterWorldSize != 0)
        {
            columns++;
        }

        this.Clusters = new Cluster[rows, columns];
        for (short row = 0; row < rows; row ++)
        {
            for (short column = 0; column < columns; column ++)
            {
                // Every cluster gets level 0 and the same side length as this abstraction.
                this.Clusters[row, column] = new Cluster(this.World, this.HierarchicalPathfinding, row, column, this.ClusterWorldSize, 0);
            }
        }

    }
}
