/*
 * Builds and holds the node and edge graph that the hierarchical search walks. The constructor
 * creates level 0. For each contact area of each low-level cluster it places up to two gate node
 * pairs joined by inter edges in both directions. It then links every pair of nodes inside each
 * cluster with intra edges for each movement capacity they share. Load calls AddLevelToGraph once
 * per higher level in rising order: it re-tags existing gate nodes with the new level, adds them
 * to the larger clusters, and links each cluster's nodes with intra edges of that level.
 * ResetNodes clears per-node search state and must run before each search.
 */
using Cyrotor;
using System.Collections.Generic;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

[Diagnostics.Tag("Pathfinding")]
public class PathFindingGraph
{
    /// <summary>
    /// Gives the transition costs used for the inter edges between the two sides of a contact area.
    /// </summary>
    IPathfindingService pathfindingService;

    /// <summary>
    /// Taken from the low-level abstraction and passed to GetNodePositions when gates are placed.
    /// </summary>
    World world;

    /// <summary>
    /// The low-level abstraction comes first, followed by one entry per added level in the order
    /// they were added.
    /// </summary>
    List<IWorldAbstraction> worldAbstractions = new List<IWorldAbstraction>();

    public PathFindingGraph(WorldLowLevelAbstraction abstractWorld, PathfindingMovementCapacity[] movementCapacities)
    {
        this.pathfindingService = Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
        this.world = abstractWorld.World;

        BuildGraph(abstractWorld, movementCapacities);
    }

    /// <summary>
    /// Every node created for the graph. The search also adds and removes its temporary start and
    /// goal nodes here.
    /// </summary>
    public List<PathFindingNode> Nodes { get; private set; }

    public void AddLevelToGraph(WorldAbstraction worldAbstraction, byte level, PathfindingMovementCapacity[] movementCapacities)
    {
        this.worldAbstractions.Add(worldAbstraction);
        int clusterRow = worldAbstraction.Clusters.GetLength(0);
        int clusterColumn = worldAbstraction.Clusters.GetLength(1);
        for (int row = 0; row < clusterRow; row++)
        {
            for (int column = 0; column < clusterColumn; column++)
            {
                Cluster cluster = worldAbstraction.Clusters[row, column];
                // All contact areas of the level are tagged first, so the second pass sees every
                // gate node of each cluster before it measures paths between them.
                for (int i = 0; i < cluster.ClusterContactAreas.Count; i++)
                {
                    ClusterContactArea contact = cluster.ClusterContactAreas[i];

                    SetClusterContactAreaLevel(contact, level, worldAbstraction.HierarchicalPathfinding);
                }
            }
        }

        for (int row = 0; row < clusterRow; row++)
        {
            for (int column = 0; column < clusterColumn; column++)
            {
                Cluster cluster = worldAbstraction.Clusters[row, column];
                List<PathFindingNode> clusterNodes = cluster.Nodes;

                // A pair of nodes gets one edge per capacity that both share. For example, two
                // nodes with two common capacities get two edges in each direction, because the
                // pair is visited in both orders.
                for (int movementCapacityIndex = 0; movementCapacityIndex < movementCapacities.Length; movementCapacityIndex++)
                {
                    for (int i = 0; i < clusterNodes.Count; i++)
                    {
                        PathFindingNode node = clusterNodes[i];

                        if ((movementCapacities[movementCapacityIndex] & node.MovementCapacities) == PathfindingMovementCapacity.None)
                        {
                            continue;
                        }

                        for (int j = 0; j < clusterNodes.Count; j++)
                        {
                            PathFindingNode clusterNode = clusterNodes[j];
                            if (node == clusterNode)
                            {
                                continue;
                            }

                            if ((movementCapacities[movementCapacityIndex] & clusterNode.MovementCapacities) == PathfindingMovementCapacity.None)
                            {
                                continue;
                            }

                            // Intra edges at this level use path lengths inside the larger
                            // cluster, and infinite lengths produce no edge.
                            float dist = cluster.GetPathLengthInCluster(node, clusterNode, movementCapacities[movementCapacityIndex]);                            
                            if (dist < float.PositiveInfinity)
                            {
                                node.AddEdge(clusterNode, dist, PathFindingEdge.EdgeType.Intra, level, movementCapacities[movementCapacityIndex]);
                            }
                        }
                    }
                }
            }
        }
    }

    public IWorldAbstraction[] GetWorldAbstractions()
    {
        // Returns a copy, so callers cannot change the internal list.
        return this.worldAbstractions.ToArray();
    }
    
    public void ResetNodes()
    {
        // Clears the search state of every node, including temporary nodes the search has
        // inserted.
        for (int i = 0; i < this.Nodes.Count; i++)
        {
            this.Nodes[i].ResetAStarCache();
        }
    }

    /// <summary>
    /// Initialize all nodes and edges of a two-gate contact area.
    /// </summary>
    private void AddClusterContactArea(ClusterContactArea contactArea, byte level, HierarchicalPathfindingAStar pathfinding)
    {        
        // Ignore if the contact area is already connected.
        if (contactArea.IsConnected())
        {
            return;
        }
        
        // Gate nodes are found by position in each cluster's list, so a tile used by several
        // contact areas keeps a single node. A new node goes into both the cluster list and the
        // graph list.
        List<PathFindingNode> inputNodes = contactArea.Input.Cluster.Nodes;
        List<PathFindingNode> outputNodes = contactArea.Output.Cluster.Nodes;
        List<WorldPosition[]> gates = contactArea.GetNodePositions(this.world, pathfinding);
        for (int i = 0; i < gates.Count; i++)
        {
            PathFindingNode inputNode = inputNodes.Find(node => node.Position == gates[i][0]);
            PathFindingNode outputNode = outputNodes.Find(delegate(PathFindingNode node)
            {
                return node.Position == gates[i][1];
            });

            if (inputNode == null)
            {
                inputNode = new PathFindingNode(level, gates[i][0]);
                inputNodes.Add(inputNode);
                this.Nodes.Add(inputNode);
            }

            if (outputNode == null)
            {
                outputNode = new PathFindingNode(level, gates[i][1]);
                outputNodes.Add(outputNode);
                this.Nodes.Add(outputNode);
            }

            // Capacities accumulate with OR, so a node shared by contact areas of different
            // capacities carries all of them.
            inputNode.MovementCapacities |= contactArea.MovementCapacity;
            outputNode.MovementCapacities |= contactArea.MovementCapacity;

            // Each direction gets an inter edge only when its transition cost is finite, and both
            // edges carry the contact's capacity.
            float dist = pathfindingService.GetTransitionCost(inputNode.Position, outputNode.Position, contactArea.MovementCapacity);
            if (!float.IsInfinity(dist))
            {
                inputNode.AddEdge(outputNode, dist, PathFindingEdge.EdgeType.Inter, level, contactArea.MovementCapacity);
            }

            dist = pathfindingService.GetTransitionCost(outputNode.Position, inputNode.Position, contactArea.MovementCapacity);
            if (!float.IsInfinity(dist))
            {
                outputNode.AddEdge(inputNode, dist, PathFindingEdge.EdgeType.Inter, level, contactArea.MovementCapacity);
            }
        }
    }

    /// <summary>
    /// Compute graph.
    /// </summary>
    private void BuildGraph(WorldLowLevelAbstraction abstractWorld, PathfindingMovementCapacity[] movementCapacities)
    {
        // The low-level abstraction is always the first entry, and AddLevelToGraph appends higher
        // ones after it.
        this.worldAbstractions.Clear();
        this.worldAbstractions.Add(abstractWorld);
        
        int rowCount = abstractWorld.Clusters.GetLength(0);
        int columnCount = abstractWorld.Clusters.GetLength(1);
        this.Nodes = new List<PathFindingNode>();

        // Build clusters edges between cluster.
        for (int row = 0; row < rowCount; row++)
        {
            for (int column = 0; column < columnCount; column++)
            {
                Cluster lowLevelCluster = abstractWorld.Clusters[row, column];
                for (int i = 0; i < lowLevelCluster.ClusterContactAreas.Count; i++)
                {
                    ClusterContactArea contactArea = lowLevelCluster.ClusterContactAreas[i];                    
                    // Every gate and inter edge built here has level 0.
                    AddClusterContactArea(contactArea, 0, abstractWorld.HierarchicalPathfinding);
                }
            }
        }

        //Create inner cluster edges.
        for (int row = 0; row < rowCount; row++)
        {
            for (int column = 0; column < columnCount; column++)
            {
                Cluster lowLevelCluster = abstractWorld.Clusters[row, column];
                List<PathFindingNode> clusterNodes = lowLevelCluster.Nodes;

                // Runs after all contact areas are placed, so each cluster's node list is
                // complete. Every ordered pair of distinct nodes gets an intra edge per shared
                // capacity when a finite path exists.
                for (int i = 0; i < clusterNodes.Count; i++)
                {
                    PathFindingNode node = clusterNodes[i];

                    for (int j = 0; j < clusterNodes.Count; j++)
                    {
                        PathFindingNode clusterNode = clusterNodes[j];
                        if (node == clusterNode)
                        {
                            continue;
                        }

                        for (int movementCapacityIndex = 0; movementCapacityIndex < movementCapacities.Length; movementCapacityIndex++)
                        {
                            if ((node.MovementCapacities & movementCapacities[movementCapacityIndex]) == PathfindingMovementCapacity.None)
                            {
                                continue;
                            }

                            if ((clusterNode.MovementCapacities & movementCapacities[movementCapacityIndex]) == PathfindingMovementCapacity.None)
                            {
                                continue;
                            }

                            float dist = lowLevelCluster.GetPathLengthInCluster(node, clusterNode, movementCapacities[movementCapacityIndex]);
                            if (dist < float.PositiveInfinity)
                            {
                                node.AddEdge(clusterNode, dist, PathFindingEdge.EdgeType.Intra, 0, movementCapacities[movementCapacityIndex]);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Create nodes and edges on specified level.
    /// </summary>
    private void SetClusterContactAreaLevel(ClusterContactArea contactArea, byte level, HierarchicalPathfindingAStar pathfinding)
    {
        // Finds the clusters at this level that contain the positions of the contact's two
        // clusters. The gate nodes are then added to those larger clusters.
        Cluster inputCluster = pathfinding.FindCluster(contactArea.Input.Cluster.WorldPosition, level);
        Cluster outputCluster = pathfinding.FindCluster(contactArea.Output.Cluster.WorldPosition, level);
        List<PathFindingNode> inputNodes = contactArea.Input.Cluster.Nodes;
        List<PathFindingNode> outputNodes = contactArea.Output.Cluster.Nodes;
        // Gate positions are computed again here. The nodes on them must already exist from level
        // 0, or an error is logged and the pair is skipped.
        List<WorldPosition[]> gates = contactArea.GetNodePositions(this.world, pathfinding);
        for (int i = 0; i < gates.Count; i++)
        {
            PathFindingNode inputNode = inputNodes.Find(delegate(PathFindingNode node)
            {
                return node.Position.Row == gates[i][0].Row && node.Position.Column == gates[i][0].Column;
            });
            PathFindingNode outputNode = outputNodes.Find(delegate(PathFindingNode node)
            {
                return node.Position.Row == gates[i][1].Row && node.Position.Column == gates[i][1].Column;
            });

            if (inputNode == null)
            {
                Diagnostics.LogError("Error : can't find input node.");
                continue;
            }

            if (outputNode == null)
            {
                Diagnostics.LogError("Error : can't find output node.");
                continue;
            }

            // The Contains checks stop a node that serves several contact areas from being listed
            // twice in the larger cluster.
            if (!inputCluster.Nodes.Contains(inputNode))
            {
                inputCluster.Nodes.Add(inputNode);
            }

            if (!outputCluster.Nodes.Contains(outputNode))
            {
                outputCluster.Nodes.Add(outputNode);
            }

            // Re-tags the edges between the pair with this level and raises both nodes to it.
            // Searches at this level or above then keep the nodes and can use the edges.
            inputNode.SetLevel(level, outputNode);
            outputNode.SetLevel(level, inputNode);
        }
    }
}
