using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Picks one of the army's own cities whose defence is at least 20% of its maximum. The score is
/// the defence ratio boosted by closeness. The chosen city is written to Output_TargetVarName.
/// </summary>
public class AIBehaviorTreeNode_Decorator_SelectCityToFortify : AIBehaviorTreeNode_Decorator
{
    public AIBehaviorTreeNode_Decorator_SelectCityToFortify()
    {
        MaximumTurnDistance = 10f;
    }

    [XmlAttribute]
    public float MaximumTurnDistance { get; set; }

    [XmlAttribute]
    public string Output_TargetVarName { get; set; }

    [XmlAttribute]
    public string TargetListVarName { get; set; }

    private ArmyAction_Fortify armyActionFortify;

    public override bool Initialize(BehaviourTree behaviourTree)
    {
        // Pull the ArmyAction definition for Fortify.
        IDatabase<ArmyAction> database = Databases.GetDatabase<ArmyAction>(false);
        // If the definition is missing or is not an ArmyAction_Fortify, the field stays null and
        // Execute always fails.
        if (database.TryGetValue("ArmyActionFortify", out ArmyAction action))
        {
            // Convert to the concrete army action to get the cost.
            armyActionFortify = action as ArmyAction_Fortify;
        }

        return base.Initialize(behaviourTree);
    }

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        if (armyActionFortify == null)
        {
            return State.Failure;
        }

        // Check army attribute in the behaviour tree context.
        if (GetArmyUnlessLocked(aiBehaviorTree, "$Army", out Army army) != AIArmyMission.AIArmyMissionErrorCode.None)
        {
            return State.Failure;
        }

        // Check if we have some action points left for this action
        float maxActionPoint = army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
        float spentActionPoint = army.GetPropertyValue(SimulationProperties.ActionPointsSpent);
        float actionCost = armyActionFortify.GetCostInActionPoints();

        // Equality passes, so the army only needs at least the fortify cost left. For
        // example, with a maximum of 3, 2 spent and a cost of 1, the check passes.
        if (maxActionPoint < spentActionPoint + actionCost)
        {
            aiBehaviorTree.ErrorCode = AIBehaviorTree.Error.NoMoreActionPoint;
            return State.Failure;
        }

        // Check in behaviour tree context.
        if (!aiBehaviorTree.Variables.ContainsKey(this.TargetListVarName))
        {
            return State.Failure;
        }

        // Pull the target list from the context.
        List<IWorldPositionable> targetList = aiBehaviorTree.Variables[this.TargetListVarName] as List<IWorldPositionable>;
        if (targetList == null)
        {
            aiBehaviorTree.ErrorCode = AIBehaviorTree.Error.InvalidTargetList;
            return State.Failure;
        }

        if (targetList.Count == 0)
        {
            // Early-out on empty list.
            aiBehaviorTree.ErrorCode = AIBehaviorTree.Error.InvalidTargetList;
            return State.Failure;
        }

        // Starting at zero means a city whose boosted score is zero or less is never picked.
        float maxScore = 0f;
        float armySpeed = army.GetPropertyValue(SimulationProperties.MaximumMovement);
        City bestTarget = null;

        // Browse all targets to find the best one.
        IWorldPositionningService positioningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
        for (int j = 0; j < targetList.Count; j++)
        {
            if (!(targetList[j] is City city) || city.Empire != army.Empire)
            {
                // Ignore destination that are not our cities.
                continue;
            }


            float cityDefense = city.GetPropertyValue(SimulationProperties.CityDefensePoint);
            float maxCityDefense = city.GetPropertyValue(SimulationProperties.MaximumCityDefensePoint);
            if (cityDefense < maxCityDefense * 0.2f)
            {
                // Ignore this city if its defense is below 20%.
                continue;
            }

            float rate = cityDefense / maxCityDefense;
            float distanceInTurn = positioningService.GetDistance(army.WorldPosition, city.WorldPosition) / armySpeed;
            // Positive when the city is closer than half of MaximumTurnDistance, and negative
            // beyond that. With the default of 10: 0 turns gives 0.5, 5 turns gives 0, and 10
            // turns gives -0.5. After the 0.3 factor, Boost therefore gets 0.15, 0 and -0.15.
            float distanceDelta = 0.5f - distanceInTurn / this.MaximumTurnDistance;

            rate = AILayer.Boost(rate, distanceDelta * 0.3f);

            // Strict comparison keeps the earliest city in the list when scores tie.
            if (rate > maxScore)
            {
                maxScore = rate;
                bestTarget = city;
            }
        }

        if (bestTarget is { })
        {
            // Update variables in the context.
            if (aiBehaviorTree.Variables.ContainsKey(this.Output_TargetVarName))
            {
                aiBehaviorTree.Variables[this.Output_TargetVarName] = bestTarget;
            }
            else
            {
                aiBehaviorTree.Variables.Add(this.Output_TargetVarName, bestTarget);
            }

            return State.Success;
        }

        return State.Failure;
    }
}
