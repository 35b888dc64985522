/*
 * Finds, for two adjacent cluster gates with one movement capacity, the tiles on each side that
 * border a tile of the other gate with a finite transition cost. From those tiles it builds the
 * gate position pairs used by the pathfinding graph. The constructor fills both tile lists once,
 * and every other member only reads them. GetNodePositions yields at most two crossings: one near
 * the start of the input list and, when the area is wide, one near its end. IsConnected reads
 * edges already on the clusters' nodes, so its answer depends on how far the graph has been built.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Contact area between two clusters. It is a plane aligned on the axis between the two clusters
/// with two cluster gate tiles on the lateral axes. The thickness is one tile.
/// </summary>
[Diagnostics.Tag("Pathfinding")]
public class ClusterContactArea
{
    /// <summary>
    /// Resolved once in the constructor and reused by every passability check in this class.
    /// </summary>
    IPathfindingService pathfindingService;

    /// <summary>
    /// Input tiles that have at least one neighbour in Output reachable at finite transition cost,
    /// kept in the order of Input.Tiles.
    /// </summary>
    List<WorldPosition> inputTiles = new List<WorldPosition>();

    /// <summary>
    /// Output tiles with a finite-cost neighbour in Input, tested in the output-to-input direction,
    /// so this list can be longer or shorter than the input list.
    /// </summary>
    List<WorldPosition> outputTiles = new List<WorldPosition>();

    public ClusterContactArea(World world, ClusterGate inputCluster, ClusterGate outputCluster)
    {
        // Every transition cost below uses the one shared capacity, and the neighbour loops only
        // look one step away, so the gates must match and touch.
        Diagnostics.Assert(inputCluster.MovementCapacity == outputCluster.MovementCapacity);
        Diagnostics.Assert(inputCluster.IsAdjacent(outputCluster, world.WorldParameters));

        this.pathfindingService = Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
        this.Input = inputCluster;
        this.Output = outputCluster;
        this.MovementCapacity = inputCluster.MovementCapacity;

        for (int i = 0; i < Input.Tiles.Count; i++)
        {
            WorldPosition position = Input.Tiles[i];
            for (int j = 0; j < 6; j++)
            {
                WorldPosition neighboor = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(position, (WorldOrientation)j), world.WorldParameters);
                // An infinite cost marks a blocked step, so the tile counts only when moving into
                // the output gate is passable for this capacity.
                if (Output.Contains(neighboor) && !float.IsInfinity(this.pathfindingService.GetTransitionCost(position, neighboor, MovementCapacity)))
                {
                    inputTiles.Add(position);
                    // Stops at the first passable neighbour, so each entry of Input.Tiles is added
                    // at most once.
                    break;
                }
            }
        }

        for (int i = 0; i < Output.Tiles.Count; i++)
        {
            WorldPosition position = Output.Tiles[i];
            for (int j = 0; j < 6; j++)
            {
                WorldPosition neighboor = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(position, (WorldOrientation)j), world.WorldParameters);
                if (Input.Contains(neighboor) && !float.IsInfinity(this.pathfindingService.GetTransitionCost(position, neighboor, MovementCapacity)))
                {
                    outputTiles.Add(position);
                    break;
                }
            }
        }
    }

    //# PROPERTIES ############################################################
    #region PROPERTIES

    public ClusterGate Input { get; private set; }

    public PathfindingMovementCapacity MovementCapacity { get; private set; }

    public ClusterGate Output { get; private set; }

    public int Size
    {
        get
        {
            // The smaller side limits the crossings. With 7 input and 4 output tiles this gives 4,
            // which is not above 5, so GetNodePositions makes only one gate.
            return Math.Min(inputTiles.Count, outputTiles.Count);
        }
    }

    #endregion
    //# BUSINESS METHODS ######################################################
    #region BUSINESS METHODS

    public bool Contains(WorldPosition position)
    {
        return this.inputTiles.Contains(position) || this.outputTiles.Contains(position);
    }

    /// <summary>
    /// Get the gate positions.
    /// </summary>
    public List<WorldPosition[]> GetNodePositions(World world, HierarchicalPathfindingAStar pathfinding)
    {
        // Each entry is a pair: index 0 is an input tile and index 1 is a tile of the output gate.
        List<WorldPosition[]> gates = new List<WorldPosition[]>();
        // Stays -1 when no input tile has a passable neighbour, and the method then returns an
        // empty list.
        int start = -1;
        for (int i = 0; i < this.inputTiles.Count; i++)
        {
            List<WorldPosition> possibleDestinations = GetPossibleDestinations(world, this.inputTiles[i], this.Output);
            if (possibleDestinations.Count > 0)
            {
                // Prefers an output-cluster node already standing on a reachable neighbour, so
                // contact areas share gate nodes. Otherwise it takes the first reachable neighbour
                // in orientation order.
                PathFindingNode node = this.Output.Cluster.Nodes.Find(delegate(PathFindingNode outputNode)
                {
                    return possibleDestinations.Contains(outputNode.Position);
                });
                if (node != null)
                {
                    gates.Add(new WorldPosition[] { this.inputTiles[i], node.Position });
                }
                else
                {
                    gates.Add(new WorldPosition[] { this.inputTiles[i], possibleDestinations[0] });
                }
                start = i;
                break;
            }
        }

        if (start >= 0)
        {
            // Wide areas get a second gate, searched backwards from the last input tile down to
            // start + 5. With start 0 and 9 input tiles, indices 8 down to 5 are tried.
            if (this.Size > 5)
            {
                for (int i = this.inputTiles.Count - 1; i >= start + 5; i--)
                {
                    List<WorldPosition> possibleDestinations = GetPossibleDestinations(world, this.inputTiles[i], this.Output);
                    if (possibleDestinations.Count > 0)
                    {
                        PathFindingNode node = this.Output.Cluster.Nodes.Find(delegate(PathFindingNode outputNode)
                        {
                            return possibleDestinations.Contains(outputNode.Position);
                        });
                        if (node != null)
                        {
                            gates.Add(new WorldPosition[] { this.inputTiles[i], node.Position });
                        }
                        else
                        {
                            gates.Add(new WorldPosition[] { this.inputTiles[i], possibleDestinations[0] });
                        }
                        break;
                    }
                }
            }
        }
        
        return gates;
    }

    /// <summary>
    /// Check if all connections in a cluster contact area can be made.
    /// </summary>
    public bool IsConnected()
    {
        // Collects the nodes already on this area's tiles in each cluster. Any edge from an input
        // node to one of those output nodes counts, whatever its level or capacity, and the
        // output-to-input direction is not checked.
        List<PathFindingNode> inputNodes = this.Input.Cluster.Nodes.FindAll(node => this.inputTiles.Contains(node.Position));
        List<PathFindingNode> outputNodes = this.Output.Cluster.Nodes.FindAll(node => this.outputTiles.Contains(node.Position));
        for (int i = 0; i < outputNodes.Count; i++)
        {
            if (inputNodes.Exists(node => node.Edges.Exists(edge => edge.Destination == outputNodes[i])))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies the same test as the constructor but returns every passable neighbour in the
    /// destination gate, in orientation order 0 to 5.
    /// </summary>
    private List<WorldPosition> GetPossibleDestinations(World world, WorldPosition position, ClusterGate destinationEntrance)
    {        
        List<WorldPosition> list = new List<WorldPosition>();
        for (int i = 0; i < 6; i++)
        {
            WorldPosition neighbour = WorldPosition.GetValidPosition(WorldPosition.GetNeighbourTile(position, (WorldOrientation)i), world.WorldParameters);
            if (destinationEntrance.Contains(neighbour) && !float.IsInfinity(this.pathfindingService.GetTransitionCost(position, neighbour, MovementCapacity)))
            {
                list.Add(neighbour);
            }
        }
        return list;
    }

    #endregion
}
