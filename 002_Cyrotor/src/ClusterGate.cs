/*
 * Holds one cluster's gate tiles for a single movement capacity, filled through AddTile, and
 * answers the membership and adjacency checks used when contact areas are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ClusterGate
{
    public ClusterGate(Cluster cluster, PathfindingMovementCapacity movementCapacity)
    {
        this.Cluster = cluster;
        this.MovementCapacity = movementCapacity;
        // Starts empty. AddTile does not filter duplicates, and Contains is a linear scan.
        this.Tiles = new List<WorldPosition>();
    }

    public Cluster Cluster { get; private set; }

    public PathfindingMovementCapacity MovementCapacity { get; private set; }

    public List<WorldPosition> Tiles { get; private set; }
    
    public void AddTile(WorldPosition position)
    {
        this.Tiles.Add(position);
    }

    public bool Contains(WorldPosition position)
    {
        return this.Tiles.Contains(position);
    }

    /// <summary>
    /// Compares every pair of tiles and returns true at the first pair that is exactly one tile
    /// apart, using the world's cyclic flag and column count.
    /// </summary>
    public bool IsAdjacent(ClusterGate otherEntrance, WorldParameters worldParameters)
    {
        for (int i = 0; i < this.Tiles.Count; i++)
        {
            if (otherEntrance.Tiles.Any((otherPosition) => WorldPosition.GetDistance(Tiles[i], otherPosition, worldParameters.IsCyclicWorld, worldParameters.Columns) == 1))
            {
                return true;
            }
        }
        return false;
    }
}
