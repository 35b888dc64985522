using Cyrotor;
using System.Collections.Generic;

/// <summary>
/// This class is a low level implementation of the PathfindingAStar in order to compute hierarchical
/// pathfinding A*. The extended node is use to generate the graph used to solve hierarchical problems.
/// </summary>
[Diagnostics.Tag("Pathfinding")]
public class PathFindingNode : PathfindingAStar.Node
{    
    /// <summary>
    /// The highest level this node belongs to. Searches at a level above it ignore the node.
    /// </summary>
    public byte Level;

    public PathfindingMovementCapacity MovementCapacities;

    public PathFindingNode(byte level, WorldPosition position)
        : base(position)
    {
        this.Level = level;
        this.Edges = new List<PathFindingEdge>();
    }

    public List<PathFindingEdge> Edges { get; private set; }

    public void AddEdge(PathFindingNode destination, float cost, PathFindingEdge.EdgeType edgeType, byte level,
                        PathfindingMovementCapacity movementCapacity)
    {
        // This is only a warning: the edge is still added.
        if ((movementCapacity & destination.MovementCapacities) == PathfindingMovementCapacity.None || float.IsInfinity(cost))
        {
            Diagnostics.LogWarning("Movement capacities are invalid between edge and node. edge = {0} node = {1}", movementCapacity, destination.MovementCapacities);
        }

        this.Edges.Add(new PathFindingEdge(destination, cost, edgeType, level, movementCapacity));
    }

    /// <summary>
    /// Retags every edge to destination, including the extra edges kept per capacity, and then sets
    /// this node's level.
    /// </summary>
    public void SetLevel(byte level, PathFindingNode destination)
    {
        for (int i = 0; i < this.Edges.Count; i++)
        {
            PathFindingEdge edge = this.Edges[i];
            if (edge.Destination == destination)
            {                
                this.Edges[i] = new PathFindingEdge(destination, this.Edges[i].Weigth, this.Edges[i].Type, level, this.Edges[i].MovementCapacity);
            }
        }
        this.Level = level;
    }
}
