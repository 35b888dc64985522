  
/// <summary>
/// A node can refer to one of several nodes. Edges are the path between two nodes.
/// </summary>
public struct PathFindingEdge
{
    /// <summary>
    /// Edge is a struct. To change it, the list entry must be replaced, as SetLevel does.
    /// </summary>
    public PathFindingNode Destination;

    /// <summary>
    /// The edge is usable in searches at this level and above.
    /// </summary>
    public byte Level;

    public PathfindingMovementCapacity MovementCapacity;

    public EdgeType Type;

    /// <summary>
    /// An infinite Weigth makes the search skip the edge.
    /// </summary>
    public float Weigth;

    public PathFindingEdge(PathFindingNode destination, float weight, EdgeType type, byte level, PathfindingMovementCapacity movementCapacity)
    {
        Destination = destination;
        Weigth = weight;
        Type = type;
        Level = level;
        MovementCapacity = movementCapacity;
    }

    public enum EdgeType : byte
    {
        Intra,

        Inter
    }
}
