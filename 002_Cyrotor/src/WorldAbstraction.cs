/*
 * Builds one higher level of the pathfinding hierarchy on top of an existing abstraction, covering
 * the world with coarser clusters whose side is a multiple of the lower level's. The constructor
 * shares the lower level's World and HierarchicalPathfinding and lays out a cluster grid. It then
 * copies up from the lower clusters only the contact areas that lead out of each new cluster.
 * Lookups map a world position to its cluster by integer division, and Dispose releases the grid
 * and drops the shared references.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using System;
using System.Collections.Generic;

[Tag("Pathfinding")]
public class WorldAbstraction : IDisposable, IWorldAbstraction
{
    public HierarchicalPathfindingAStar HierarchicalPathfinding { get; private set; }

    public Cluster[,] Clusters { get; private set; }

    public World World { get; private set; }

    public short ClusterWorldSize { get; private set; }

    public byte Level { get; private set; }

    /// <summary>
    /// Always overwritten by the constructor; it holds how many lower-level cluster widths make up
    /// one side of a cluster at this level.
    /// </summary>
    private short clusterSize = 2;

    public WorldAbstraction(IWorldAbstraction worldAbstraction, short clusterSize)
    {
        this.HierarchicalPathfinding = worldAbstraction.HierarchicalPathfinding;
        this.World = worldAbstraction.World;

        this.clusterSize = clusterSize;
        // Sizes multiply up the levels, e.g. a lower size of 10 with clusterSize 2 gives 20 world
        // cells per side.
        this.ClusterWorldSize = (short)(this.clusterSize * worldAbstraction.ClusterWorldSize);
        this.Level = (byte)(worldAbstraction.Level + 1);

        this.Clusters = null;
        // Clusters must exist before BuildEntrances runs, which otherwise logs an error and
        // returns.
        this.BuildClusters(worldAbstraction);

        this.BuildEntrances(worldAbstraction);
    }

    ~WorldAbstraction()
    {
        this.Dispose(false);
    }

    public Cluster GetClusterFromWorldPosition(WorldPosition position)
    {
        // With size 20, row 45 falls in cluster row 2; an index beyond the grid throws
        // IndexOutOfRangeException.
        int row = position.Row / this.ClusterWorldSize;
        int col = position.Column / this.ClusterWorldSize;
        return this.Clusters[row, col];
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Only an explicit Dispose call disposes the clusters; the finalizer path just clears the
        // references.
        if (disposing)
        {
            foreach (Cluster cluster in this.Clusters)
            {
                cluster.Dispose();
            }
        }

        this.Clusters = new Cluster[0, 0];
        this.HierarchicalPathfinding = null;
        this.World = null;
    }

    private void BuildClusters(IWorldAbstraction worldAbstraction)
    {
        // Rounds up so a partial band at the edge gets its own cluster, e.g. 45 rows at size 20
        // gives 3 cluster rows.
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

        Diagnostics.Log(string.Format("BuildClusters : {0}x{1} clusters to build at level {2}.", rows, columns, this.Level));

        this.Clusters = new Cluster[rows, columns];
        for (short row = 0; row < rows; row++)
        {
            for (short column = 0; column < columns; column++)
            {
                this.Clusters[row, column] = new Cluster(this.World, this.HierarchicalPathfinding, row, column, this.ClusterWorldSize, this.Level);
            }
        }
    }

    private void BuildEntrances(IWorldAbstraction worldAbstraction)
    {
        if (this.Clusters == null)
        {
            Diagnostics.LogError("BuildEntrances : Error ! no clusters computed.");
            return;
        }

        foreach (Cluster cluster in this.Clusters)
        {
            // Every lower-level cluster is tested against every cluster here, so cost grows with
            // the product of the two grid sizes.
            foreach (Cluster subCluster in worldAbstraction.Clusters)
            {
                if (cluster.IsInCluster(subCluster))
                {
                    List<ClusterContactArea> subContactAreas = subCluster.ClusterContactAreas;
                    for (int i = 0; i < subContactAreas.Count; i++)
                    {
                        // Areas whose output lies inside the same cluster are internal to it and
                        // are skipped; only the ones crossing its border are added.
                        if (!cluster.IsInCluster(subContactAreas[i].Output.Cluster))
                        {
                            cluster.ClusterContactAreas.Add(subContactAreas[i]);
                        }
                    }
                }
            }
        }
    }
}
