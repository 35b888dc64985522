/*
 * A disposable layer over World that maps world positions onto a two-dimensional Cluster grid. It
 * also has a level, a cluster size and a hierarchical A* pathfinder.
 */
using System;

public interface IWorldAbstraction : IDisposable
{
	HierarchicalPathfindingAStar HierarchicalPathfinding { get; }

	Cluster[,] Clusters { get; }

	World World { get; }

	byte Level { get; }

	short ClusterWorldSize { get; }

	Cluster GetClusterFromWorldPosition(WorldPosition position);
}
