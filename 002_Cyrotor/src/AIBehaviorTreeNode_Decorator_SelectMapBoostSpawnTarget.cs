using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Select the nearest mapboost to spawn and store it in the output target variable of the AIBehaviorTree.
/// Only mapboosts on the army's continent, within the maximum turn distance and matching the army's
/// ground or sea movement are considered.
/// </summary>
public class AIBehaviorTreeNode_Decorator_SelectMapBoostSpawnTarget : AIBehaviorTreeNode_Decorator
{
    private IWorldPositionningService worldPositionningService = null;
    private IDownloadableContentService downloadableContentService;
    private IMapBoostService mapBoostService = null;
    private IDatabase<SimulationDescriptor> simulationDescriptorsDatabase = null;

    public AIBehaviorTreeNode_Decorator_SelectMapBoostSpawnTarget()
    {
        MaximumTurnDistance = 5f;
        // A negative value turns the opportunity check off, because that check only runs when the
        // value is zero or more.
        OpportunityMaximumTurn = -1;
    }

    // The maximum distance in turn of move we want find a candiate for our mapboost target.
    [XmlAttribute]
    public float MaximumTurnDistance { get; set; }

    // The output variable name for the map boost target.
    [XmlAttribute]
    public string Output_TargetVarName { get; set; }

    // Limit added distance for the opportunity check.
    [XmlAttribute]
    public float OpportunityMaximumTurn { get; set; }

    // Distance evaluation from this main target position.
    [XmlAttribute]
    public string OpportunityMainTargetPosition { get; set; }

    public override bool Initialize(BehaviourTree behaviourTree)
    {
        IGameService gameService = Services.GetService<IGameService>();

        Diagnostics.Assert(gameService != null);

        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();

        Diagnostics.Assert(this.worldPositionningService != null);

        this.downloadableContentService = Services.GetService<IDownloadableContentService>();

        Diagnostics.Assert(this.downloadableContentService != null);

        this.simulationDescriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(true);

        Diagnostics.Assert(this.simulationDescriptorsDatabase != null);

        this.mapBoostService = gameService.Game.Services.GetService<IMapBoostService>();

        Diagnostics.Assert(this.mapBoostService != null);

        return base.Initialize(behaviourTree);
    }

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        // The node always fails unless this content is shared.
        if (!this.downloadableContentService.IsShared(DownloadableContent19.ReadOnlyName))
        {
            return State.Failure;
        }

        if (GetArmyUnlessLocked(aiBehaviorTree, "$Army", out Army army) != AIArmyMission.AIArmyMissionErrorCode.None)
        {
            return State.Failure;
        }

        if (this.mapBoostService.MapBoosts.Count == 0)
        {
            return State.Failure;
        }

        Region armyRegion = this.worldPositionningService.GetRegion(army.WorldPosition);
        float armySpeed = army.GetPropertyValue(SimulationProperties.MaximumMovement);
        // Guards the division by speed below. Without it, distances in turns would be infinite or
        // NaN.
        if (armySpeed <= 0f)
        {
            return State.Failure;
        }

        // Look for all valid spawn targets
        MapBoostSpawnInfo bestMapBoostSpawnInfo = null;
        float maximumApproximatedTransitCost = 0f;
        foreach (MapBoost mapBoost in this.mapBoostService.MapBoosts.Values)
        {
            float approximatedTransitCost = 1f;

            // Skip mapboost that we already have or that we cannot access
            if (this.ArmyHasBoost(mapBoost.MapBoostDefinition, army))
            {
                continue;
            }

            bool isReachableByGround = !this.worldPositionningService.IsWaterTile(mapBoost.WorldPosition);
            // Ground boosts are only for armies that are not seafaring, and boosts on water are
            // only for seafaring armies.
            if (isReachableByGround == army.IsSeafaring)
            {
                continue;
            }

            Region mapBoostRegion = this.worldPositionningService.GetRegion(mapBoost.WorldPosition);
            if (mapBoostRegion.ContinentID != armyRegion.ContinentID)
            {
                continue;
            }

            float sqrDistance = this.worldPositionningService.GetDistance(army.WorldPosition, mapBoost.WorldPosition);
            // Distance divided by movement per turn gives the number of turns.
            float distanceInTurn = sqrDistance / armySpeed;
            if (distanceInTurn > this.MaximumTurnDistance)
            {
                continue;
            }

            // A boost on the army's own tile would divide by zero. Using 0.1 gives it a score of
            // 10, so it outranks any boost a full turn or more away.
            if (distanceInTurn == 0)
            {
                // To avoid division by 0, approximate here
                distanceInTurn = 0.1f;
            }

            // Compute a transit cost for top priority distance.
            approximatedTransitCost /= distanceInTurn;

            // Every score is positive, so the first valid boost is always taken. Ties keep the
            // earlier boost in dictionary enumeration order.
            if (approximatedTransitCost > maximumApproximatedTransitCost)
            {
                maximumApproximatedTransitCost = approximatedTransitCost;
                bestMapBoostSpawnInfo = new MapBoostSpawnInfo(mapBoost.WorldPosition);
            }
        }

        if (bestMapBoostSpawnInfo != null)
        {
            // Make sure this new location still fit in the desired criteria
            if (this.OpportunityMaximumTurn >= 0)
            {
                // If the main target variable is absent, both values stay 0. The difference is
                // then 0, so the check passes.
                int detourDistanceInTurns = 0;
                int sqrTargetDistance = 0;
                if (aiBehaviorTree.Variables.ContainsKey(OpportunityMainTargetPosition))
                {
                    // The variable must hold a WorldPosition. The unboxing cast throws on null or
                    // on any other type.
                    WorldPosition mainTarget = (WorldPosition)aiBehaviorTree.Variables[this.OpportunityMainTargetPosition];
                    if (!AIBehaviorTreeNode_Decorator_EvaluateOpportunity.IsDetourWorthCheckingFast(this.worldPositionningService, army, bestMapBoostSpawnInfo.WorldPosition, mainTarget, out sqrTargetDistance, out detourDistanceInTurns))
                    {
                        return State.Failure;
                    }
                }

                // Extra turns added by the detour, compared with the limit. For example, a detour
                // of 7 against a direct distance of 4 adds 3, which fails a limit of 2.
                if ((detourDistanceInTurns - sqrTargetDistance) > this.OpportunityMaximumTurn)
                {
                    return State.Failure;
                }
            }

            // Update variables in the context
            if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetVarName))
            {
                aiBehaviorTree.Variables[this.Output_TargetVarName] = bestMapBoostSpawnInfo;
            }
            else
            {
                aiBehaviorTree.Variables.Add(this.Output_TargetVarName, bestMapBoostSpawnInfo);
            }

            return State.Success;
        }

        return State.Failure;
    }

    /// <summary>
    /// Determines if every unit of the provided army already has all the tags of the mapboost's
    /// valid descriptors and therefore already has the mapboost relevant to those tags.
    /// </summary>
    /// <param name="definition">The mapboost to inspect</param>
    /// <param name="army">The Army in question</param>
    /// <returns>True if the army already has the boost, false otherwise.</returns>
    private bool ArmyHasBoost(MapBoostDefinition definition, Army army)
    {
        // Returns true when there are no descriptors or no units. An empty army therefore counts
        // as having every boost. Descriptors missing from the database are ignored.
        Unit[] mainUnits = army.Units.ToArray();
        List<SimulationDescriptorReference> desRefs = new List<SimulationDescriptorReference>();
        // The out parameter replaces the list created above.
        definition.GetValidDescriptors(army.Empire, out desRefs);
        if (desRefs != null)
        {
            for (int i = 0; i < desRefs.Count; i++)
            {
                if(this.simulationDescriptorsDatabase.TryGetValue(desRefs[i].Name, out SimulationDescriptor sim))
                {
                    for (int j = 0; j < mainUnits.Length; ++j)
                    {
                        if (!mainUnits[j].SimulationObject.Tags.Contains(sim.Name))
                        {
                            // One unit lacking one tag is enough to treat the boost as missing.
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }
}
