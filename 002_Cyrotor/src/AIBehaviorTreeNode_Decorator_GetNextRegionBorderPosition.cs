/*
 * Picks the next place for an AI army to move while it explores a target region, and stores that
 * position in a behaviour tree variable. On each tick, Execute reads the region index from a tree
 * variable and walks the region's borders in an order set by the index's parity, starting from the
 * border saved on the previous tick. It looks for the first border tile that the empire has
 * neither seen nor tagged. ExploreBorderTile then searches outward from that tile for a nearby
 * spot the army can stop on, and saves the border index so the next tick resumes there. When no
 * border tile is left, or no reachable spot exists, the output becomes the farthest stoppable tile
 * in the region, preferring tiles that are still unexplored.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

public class AIBehaviorTreeNode_Decorator_GetNextRegionBorderPosition : AIBehaviorTreeNode_Decorator
{
    /// <summary>
    /// Exploration order for the region's borders; Execute only ever sets Left or Right, and
    /// Undefined is just the starting value.
    /// </summary>
    public enum DirectionEnum
    {
        Left,
        Right,
        Undefined
    }

    /// <summary>
    /// The four service fields are filled by Initialize and used by every other method, so
    /// Initialize must run before Execute.
    /// </summary>
    private IPathfindingService pathfindingService;

    private IWorldAtlasAIHelper worldAtlasHelper;

    private IWorldPositionningService worldPositionningService;

    private IVisibilityService visibilityService;

    /// <summary>
    /// Scratch list of border indices, rebuilt at each Execute call in the order they will be
    /// searched.
    /// </summary>
    private List<int> bordersToExplore = new List<int>();

    /// <summary>
    /// Tiles already expanded by the current ExploreNeighbouringTiles search; ExploreBorderTile
    /// clears it before each search, and tiles are not removed on backtracking, so each tile is
    /// expanded at most once per search.
    /// </summary>
    private List<WorldPosition> visitedPositions = new List<WorldPosition>();

    [XmlAttribute]
    public string Output_DestinationVarName { get; set; }

    [XmlAttribute]
    public string TargetRegionVarName { get; set; }

    public AIBehaviorTreeNode_Decorator_GetNextRegionBorderPosition()
        : base()
    {

    }

    /// <summary>
    /// Game-level services come from the running game's service container, while the atlas helper
    /// comes from the AI scheduler's container.
    /// </summary>
    public override bool Initialize(BehaviourTree behaviourTree)
    {
        IGameService gameService = Services.GetService<IGameService>();
        worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
        pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
        worldAtlasHelper = AIScheduler.Services.GetService<IWorldAtlasAIHelper>();
        return base.Initialize(behaviourTree);
    }

    /// <summary>
    /// Returns Failure only when the army is locked or missing or the region is invalid; every
    /// other path writes an output position and returns Running.
    /// </summary>
    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        Army army;
        var lockResult = GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army);
        if (lockResult != AIArmyMission.AIArmyMissionErrorCode.None)
        {
            return State.Failure;
        }

        // Get target region and validate 
        if (string.IsNullOrEmpty(this.TargetRegionVarName) || aiBehaviorTree.Variables.ContainsKey(this.TargetRegionVarName) == false)
        {
            aiBehaviorTree.LogError(string.Format("Target region variable '{0}' not initialized.", this.TargetRegionVarName));
            return State.Failure;
        }
        int targetRegionIndex = (int)aiBehaviorTree.Variables[this.TargetRegionVarName];
        var targetRegion = worldPositionningService.World.Regions[targetRegionIndex];
        if (targetRegion == null)
        {
            aiBehaviorTree.LogError(string.Format("Target region index '{0}' is not valid.", targetRegionIndex));
            return State.Failure;
        }

        // Get exploration direction
        DirectionEnum directionToExplore = DirectionEnum.Undefined;
        // Parity picks the direction: region 4 explores Left and region 7 explores Right.
        if (targetRegionIndex % 2 == 0)
        {
            directionToExplore = DirectionEnum.Left;
        }
        else
        {
            directionToExplore = DirectionEnum.Right;
        }

        // Get previous exploration target 
        var previousBorderTarget = -1;
        // The saved border index lives in the tree variables, so it persists across ticks; an
        // index past the border count, for example after the target region changed, is treated as
        // no saved index.
        if (aiBehaviorTree.Variables.ContainsKey("PreviousBorderTargert"))
        {
            previousBorderTarget = (int)aiBehaviorTree.Variables["PreviousBorderTargert"];
            if (previousBorderTarget >= targetRegion.Borders.Length)
            {
                previousBorderTarget = -1;
            }
        }
        else
        {
            aiBehaviorTree.Variables.Add("PreviousBorderTargert", -1);
        }

        // If the previous target is invalid, find the closest border tile
        if (previousBorderTarget < 0)
        {
            // Find the closest border tile 
            int minimumDistance = System.Int32.MaxValue;
            int newBorderTileTarget = -1;
            for (int i = 0; i < targetRegion.Borders.Length; i++)
            {
                var border = targetRegion.Borders[i];
                for (int b = 0; b < border.WorldPositions.Length; b++)
                {
                    int distance = worldPositionningService.GetDistance(army.WorldPosition, border.WorldPositions[b]);
                    if (distance < minimumDistance)
                    {
                        minimumDistance = distance;
                        previousBorderTarget = i;
                        newBorderTileTarget = b;
                    }
                }
            }

            // add output and break
            if (newBorderTileTarget >= 0 && previousBorderTarget >= 0)
            {
                if (visibilityService.IsWorldPositionExploredFor(targetRegion.Borders[previousBorderTarget].WorldPositions[newBorderTileTarget], army.Empire) == false &&
                    worldAtlasHelper.IsTileTaggedAsExplored(army.Empire.Index, targetRegion.Index, targetRegion.Borders[previousBorderTarget].WorldPositions[newBorderTileTarget]) == false)
                {
                    ExploreBorderTile(aiBehaviorTree, army, targetRegion, previousBorderTarget, newBorderTileTarget);
                    return State.Running;
                }
            }
            else // There are not tiles to be explored, find furthers tile
            {
                // Reached only when the region has no border positions at all, so no closest tile
                // was found.
                aiBehaviorTree.Variables["PreviousBorderTargert"] = -1;
                AddOutputPositionToBehaviorTree(aiBehaviorTree, GetFurthestNonExploredPositionInRegion(army, targetRegion));
                return State.Running;
            }
        }

        // From the current border target, find the first valid tile that fullfills this:
        // - Has not being explored
        // - Has not being tagged as explored
        // Otherwise, move to the next border, or the previous border
        bordersToExplore.Clear();
        // The order wraps around the border array. With 5 borders and a saved index of 2, Left
        // gives 2,3,4,0,1 and Right gives 2,1,0,4,3, so every border appears exactly once.
        if (directionToExplore == DirectionEnum.Left)
        {
            // Explore in countre-clockwise direction
            for (var i = previousBorderTarget; i < targetRegion.Borders.Length; i++) // From preius border, to the last
            {
                bordersToExplore.Add(i);
            }
            for (var i = 0; i < previousBorderTarget; i++)  // Now from the first border, to the previous border.
            {
                bordersToExplore.Add(i);
            }
        }
        else
        {
            // Exploration in clockwase direction
            for (var i = previousBorderTarget; i >= 0; i--) // From preius border, to the first
            {
                bordersToExplore.Add(i);
            }
            for (var i = targetRegion.Borders.Length - 1; i > previousBorderTarget; i--)  // Now from the last border, to the previous border.
            {
                bordersToExplore.Add(i);
            }
        }

        // Now iterate the borders index
        int borderTileTarget = -1;
        int borderTarget = -1;
        for (var i = 0; i < bordersToExplore.Count; i++)
        {
            var currentBorderIndex = bordersToExplore[i];
            var border = targetRegion.Borders[currentBorderIndex];
            // Left scans each border's tiles from first to last and Right scans them from last to
            // first, so each direction takes the border tiles in a single consistent sequence.
            if (directionToExplore == DirectionEnum.Left)
            {
                // From the first tile, to the last of the current border
                for (var j = 0; j < border.WorldPositions.Length; j++)
                {
                    if (visibilityService.IsWorldPositionExploredFor(border.WorldPositions[j], army.Empire) == false &&
                        worldAtlasHelper.IsTileTaggedAsExplored(army.Empire.Index, targetRegion.Index, border.WorldPositions[j]) == false)
                    {
                        borderTarget = currentBorderIndex;
                        borderTileTarget = j;
                        break;
                    }
                }
                // if we found a tile that fullfills the condition, break the loop
                if (borderTarget >= 0 && borderTileTarget >= 0)
                {
                    break;
                }
            }
            else
            {
                // From the last tile, to the first of the current border
                for (var j = border.WorldPositions.Length - 1; j >= 0; j--)
                {
                    if (visibilityService.IsWorldPositionExploredFor(border.WorldPositions[j], army.Empire) == false &&
                        worldAtlasHelper.IsTileTaggedAsExplored(army.Empire.Index, targetRegion.Index, border.WorldPositions[j]) == false)
                    {
                        borderTarget = currentBorderIndex;
                        borderTileTarget = j;
                        break;
                    }
                }

                // if we found a tile that fullfills the condition, break the loop
                if (borderTarget >= 0 && borderTileTarget >= 0)
                {
                    break;
                }
            }
        }

        // If we didn't find the next tile to be explored, the exploration has finished.
        if (borderTarget < 0 || borderTileTarget < 0)
        {
            aiBehaviorTree.Variables["PreviousBorderTargert"] = -1;
            AddOutputPositionToBehaviorTree(aiBehaviorTree, GetFurthestNonExploredPositionInRegion(army, targetRegion));
            return State.Running;
        }

        // Final efforts at exploring the target tile.
        ExploreBorderTile(aiBehaviorTree, army, targetRegion, borderTarget, borderTileTarget);
        return State.Running;
    }

    /// <summary>
    /// Overwrites the output variable if it exists, otherwise creates it.
    /// </summary>
    private void AddOutputPositionToBehaviorTree(AIBehaviorTree aiBehaviorTree, WorldPosition position)
    {
        if (aiBehaviorTree.Variables.ContainsKey(this.Output_DestinationVarName))
        {
            aiBehaviorTree.Variables[this.Output_DestinationVarName] = position;
        }
        else
        {
            aiBehaviorTree.Variables.Add(this.Output_DestinationVarName, position);
        }
    }

    /// <summary>
    /// The search depth is capped by the army's VisionRange property, so only stoppable tiles
    /// within that many steps of the border tile are considered.
    /// </summary>
    private void ExploreBorderTile(AIBehaviorTree aiBehaviorTree, Army army, Region region, int borderTarget, int borderTileTarget)
    {
        // Explore around the target
        visitedPositions.Clear();
        WorldPosition worldPositionToExplore = ExploreNeighbouringTiles(army, region.Borders[borderTarget].WorldPositions[borderTileTarget], 0, army.GetPropertyValue(SimulationProperties.VisionRange), region.Index);
        if (worldPositionToExplore.IsValid == false)
        {
            // No stoppable tile near the border tile, so exploration falls back to the farthest
            // tile in the region.
            aiBehaviorTree.Variables["PreviousBorderTargert"] = -1;
            AddOutputPositionToBehaviorTree(aiBehaviorTree, GetFurthestNonExploredPositionInRegion(army, region));
        }
        else
        {
            // If the army already stands on the chosen tile, moving would not reveal anything new.
            // The tile is tagged so later border scans skip it, and the army is sent elsewhere.
            if (worldPositionToExplore == army.WorldPosition)  // We have already reached the point in the region?
            {
                worldAtlasHelper.TagTileAsExplored(army.Empire.Index, region.Index, worldPositionToExplore);
                aiBehaviorTree.Variables["PreviousBorderTargert"] = -1;
                AddOutputPositionToBehaviorTree(aiBehaviorTree, GetFurthestNonExploredPositionInRegion(army, region));
            }
            else
            {
                // Saving the border index makes the next tick start its wrap-around scan from this
                // border.
                aiBehaviorTree.Variables["PreviousBorderTargert"] = borderTarget;
                AddOutputPositionToBehaviorTree(aiBehaviorTree, worldPositionToExplore);
            }
        }
    }

    /// <summary>
    /// Depth-first search over the six hex neighbours. It returns the first tile that the army can
    /// stop on and pass through, ignoring fog of war, without leaving the region. Depth grows by
    /// one per step and the search fails once it exceeds maxVisionRange: with a range of 2, tiles
    /// at depths 0, 1 and 2 are tested, and depth 3 returns Invalid.
    /// </summary>
    private WorldPosition ExploreNeighbouringTiles(Army currrentArmy, WorldPosition currentTile, float currentVisionRange, float maxVisionRange, int regionIndex)
    {
        if (maxVisionRange < currentVisionRange)
        {
            return WorldPosition.Invalid;
        }

        // The starting tile itself is accepted when it is stoppable, so a passable border tile is
        // returned unchanged.
        if (pathfindingService.IsTileStopableAndPassable(currentTile, currrentArmy, PathfindingFlags.IgnoreFogOfWar))
        {
            return currentTile;
        }

        // Recursive Search
        visitedPositions.Add(currentTile);
        // The loop casts 0 to 5 to WorldOrientation to cover the six neighbour directions in turn.
        for (int i = 0; i < 6; i++)
        {
            var neighbourTile = worldPositionningService.GetNeighbourTile(currentTile, (WorldOrientation)i);
            if (visitedPositions.Contains(neighbourTile))
            {
                continue;
            }

            // Neighbours in other regions are skipped, so the result always lies in the target
            // region.
            if (regionIndex != worldPositionningService.GetRegionIndex(neighbourTile))
            {
                continue;
            }

            var newPosition = ExploreNeighbouringTiles(currrentArmy, neighbourTile, currentVisionRange + 1, maxVisionRange, regionIndex);
            if (newPosition.IsValid)
            {
                return newPosition;
            }
        }

        return WorldPosition.Invalid;
    }

    /// <summary>
    /// Uses two passes. The first takes the farthest stoppable tile the empire has not explored. If
    /// there is none, the second takes the farthest stoppable tile of any kind. Because the
    /// distance comparison is strict, ties go to the lower index. Returns Invalid if the region has
    /// no stoppable tile, and callers store that result as the output as it is.
    /// </summary>
    private WorldPosition GetFurthestNonExploredPositionInRegion(Army army, Region region)
    {
        int borderIndex = -1;
        int maximumDistance = System.Int32.MinValue;
        for (int b = 0; b < region.WorldPositions.Length; b++)
        {
            if (visibilityService.IsWorldPositionExploredFor(region.WorldPositions[b], army.Empire) == false)
            {
                if (pathfindingService.IsTileStopableAndPassable(region.WorldPositions[b], army, PathfindingFlags.IgnoreFogOfWar))
                {
                    var distance = worldPositionningService.GetDistance(army.WorldPosition, region.WorldPositions[b]);
                    if (distance > maximumDistance)
                    {
                        maximumDistance = distance;
                        borderIndex = b;
                    }
                }
            }
        }

        if (borderIndex != -1)
        {
            return region.WorldPositions[borderIndex];
        }

        borderIndex = -1;
        maximumDistance = System.Int32.MinValue;
        for (int b = 0; b < region.WorldPositions.Length; b++)
        {
            if (pathfindingService.IsTileStopableAndPassable(region.WorldPositions[b], army, PathfindingFlags.IgnoreFogOfWar))
            {
                var distance = worldPositionningService.GetDistance(army.WorldPosition, region.WorldPositions[b]);
                if (distance > maximumDistance)
                {
                    maximumDistance = distance;
                    borderIndex = b;
                }
            }
        }

        if (borderIndex != -1)
        {
            return region.WorldPositions[borderIndex];
        }

        return WorldPosition.Invalid;
    }
}
