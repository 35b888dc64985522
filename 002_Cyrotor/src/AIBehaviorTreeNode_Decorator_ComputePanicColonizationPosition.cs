/*
 * Picks a fallback city-founding tile for a colonization army: a tile from the front of its
 * commander's ordered position list that the army can reach and stop on this turn. Execute checks
 * the army, the loss tolerance and the commander, and confirms the army is still in the
 * commander's region. It then fills the shared reachable-tile table through
 * RecursivelyGetReachablePositions and scans the allowed prefix of candidates. The first match is
 * cached in the node and written to the output variable, and later calls reuse it instead of
 * searching again.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class AIBehaviorTreeNode_Decorator_ComputePanicColonizationPosition : AIBehaviorTreeNode_Decorator
{
    public AIBehaviorTreeNode_Decorator_ComputePanicColonizationPosition()
    { 
        this.LossTolerance = 0.5f;
        this.bestWorldPosition = WorldPosition.Invalid;
        this.Output_PanicColonizationPositionVarName = string.Empty;
    }

    /// <summary>
    /// Static, so all instances share one table that maps each tile to the movement left on
    /// arrival. Execute clears it before each search, so it holds only the latest search.
    /// </summary>
    private static Dictionary<WorldPosition, float> reachablePositionsInTurn = new Dictionary<WorldPosition, float>();

    [XmlAttribute]
    public float LossTolerance { get; set; }

    [XmlAttribute]
    public string Output_PanicColonizationPositionVarName { get; set; }

    /// <summary>
    /// Depth-first flood fill from startingPosition that spends range on transition costs. A tile
    /// is expanded again only when it is reached with strictly more movement left than recorded.
    /// For example, a tile first reached with 1 left and later with 2 gets its entry overwritten
    /// and is expanded again. Tiles holding an army that can attack this one act as walls, and
    /// moves that cost infinity or overdraw the range are dropped.
    /// </summary>
    public void RecursivelyGetReachablePositions(IWorldPositionningService positionningService, IPathfindingService pathfindingService, WorldPosition startingPosition, float range, Army army)
    {
        if(reachablePositionsInTurn.ContainsKey(startingPosition) == false)
        {
            reachablePositionsInTurn.Add(startingPosition, range);
        }
        else
        {
            reachablePositionsInTurn[startingPosition] = range;
        }

        PathfindingContext pfc = army.GenerateContext();

        foreach (WorldPosition neighbourPosition in WorldPosition.ParseTilesAtRange(startingPosition, 1, positionningService.World.WorldParameters))
        {
            Army otherArmy = positionningService.GetArmyAtPosition(neighbourPosition);
            if (otherArmy != null && DepartmentOfForeignAffairs.CanAttackMe(army, otherArmy))
            {
                continue;
            }

            // These flags ignore armies, sieges, fog and similar blockers, so the cost reflects
            // the terrain. Hostile armies were already filtered out above.
            float transitionCost = pathfindingService.GetTransitionCost(startingPosition, neighbourPosition, pfc, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreOtherEmpireDistrict | PathfindingFlags.IgnoreDiplomacy | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnorePOI | PathfindingFlags.IgnoreSieges);

            if (float.IsPositiveInfinity(transitionCost))
            {
                continue;
            }

            float newRange = range - transitionCost;

            float precalculatedCost;
            if (reachablePositionsInTurn.TryGetValue(neighbourPosition, out precalculatedCost) && precalculatedCost >= newRange)
            {
                continue;
            }

            if (newRange >= 0)
            {
                RecursivelyGetReachablePositions(positionningService, pathfindingService, neighbourPosition, newRange, army);
            }
        }
    }

	private WorldPosition bestWorldPosition;
    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        Army army;
        if(base.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
        { return State.Failure; }

        if(this.LossTolerance <= 0 || this.LossTolerance > 1)
        { aiBehaviorTree.LogError("Loss Tolerance must be 0 < proportion <= 1"); return State.Failure; }
        
        if (aiBehaviorTree.AICommander is AICommander_Colonization == false)
        {
            Diagnostics.LogError("behaviortree node ComputePanicColonizationPosition can only be used by AICommander_Colonization");
            return State.Failure;
        }

        // Modify LossTolerance if we are in danger
        bool inPrettyGoodShape = true; 
        foreach (Unit unit in army.Units)
        {
            if (unit.GetPropertyValue(SimulationProperties.Health) < unit.GetPropertyValue(SimulationProperties.MaximumHealth) / 2)
            {
                inPrettyGoodShape = false;
            }
        }
        
        // A healthy army halves the tolerance, and a damaged one keeps it whole. Example: with
        // tolerance 0.5 and 10 listed positions, a healthy army gets ceil(2.5) = 3 candidates, and
        // an army with any unit under half health gets 5.
        float lossTolerance = !inPrettyGoodShape ? this.LossTolerance : this.LossTolerance / 2;

        AICommander_Colonization colonizationCommander = aiBehaviorTree.AICommander as AICommander_Colonization;
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

        Region currentRegion = worldPositionningService.GetRegion(army.WorldPosition);
        
        // An army outside the commander's region gets no position, even when one is already
        // cached.
        if(currentRegion.Index != colonizationCommander.RegionIndex)
        { return State.Failure; }

        // Nothing here clears the cached tile, so the search runs only until a tile is first
        // found. Every later call returns that same tile.
        if (this.bestWorldPosition.IsValid == false)
        {
            float movementPoints = army.GetPropertyValue(SimulationProperties.Movement);
            IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();

            AIBehaviorTreeNode_Decorator_ComputePanicColonizationPosition.reachablePositionsInTurn.Clear();
            RecursivelyGetReachablePositions(worldPositionningService, pathfindingService, army.WorldPosition, movementPoints, army);

            // Math.Min keeps the bound inside the list even if the rounded product overshoots its
            // length.
            int limitIndex = Math.Min(colonizationCommander.ListOfPosition.Length, (int)Math.Ceiling(colonizationCommander.ListOfPosition.Length * lossTolerance));
            for (int index = 0; index < limitIndex; index++)
            {
                WorldPosition colonizableTileNext = colonizationCommander.ListOfPosition[index];
                // Candidates are tried in list order, so the earliest reachable tile the army may
                // stop on wins.
                if (AIBehaviorTreeNode_Decorator_ComputePanicColonizationPosition.reachablePositionsInTurn.ContainsKey(colonizableTileNext) == true)
                {
                    if (pathfindingService.IsTileStopable(colonizableTileNext, army) == true)
                    {
                        bestWorldPosition = colonizableTileNext;
                        break;
                    }
                    
                }
            }
        }

        if(this.bestWorldPosition.IsValid)
        {
            // The output is added or overwritten so that repeated runs keep the variable current.
            if (aiBehaviorTree.Variables.ContainsKey(this.Output_PanicColonizationPositionVarName) == true)
            {
                aiBehaviorTree.Variables[this.Output_PanicColonizationPositionVarName] = bestWorldPosition;
            }
            else
            {
                aiBehaviorTree.Variables.Add(this.Output_PanicColonizationPositionVarName, bestWorldPosition);
            }

            return State.Success;
        }
        
		return State.Failure;
	}

}
