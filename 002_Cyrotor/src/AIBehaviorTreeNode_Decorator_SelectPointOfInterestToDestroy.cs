/*
 * Picks the nearest point of interest that the army's destroy-building action may target, from a
 * list held in a behaviour-tree variable, and writes it into an output variable. Initialize looks
 * up the destroy action in the action database. Execute relies on that lookup and fails whenever
 * it found nothing. Before scanning targets, Execute rejects an army that cannot be obtained,
 * lacks action points or waits on the action's cooldown, setting an error code for only some of
 * these failures.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class AIBehaviorTreeNode_Decorator_SelectPointOfInterestToDestroy : AIBehaviorTreeNode_Decorator
{
    #region Fields
    /// <summary>
    /// Set in Initialize; stays null if the lookup fails or the entry is another action type, which
    /// makes every Execute fail.
    /// </summary>
    ArmyAction_DestroyRegionBuilding armyActionDestroyRegionBuilding;
    #endregion

    #region Constructor
    public AIBehaviorTreeNode_Decorator_SelectPointOfInterestToDestroy()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Output_TargetVarName names the variable that receives the chosen point; TargetListVarName
    /// names the variable holding the candidate list.
    /// </summary>
    [XmlAttribute]
    public string Output_TargetVarName { get; set; }
    [XmlAttribute]
    public string TargetListVarName { get; set; }
    #endregion

    #region AIBehaviorTreeNode_Decorator members
    public override bool Initialize(Cyrotor.Unity.AI.BehaviourTree.BehaviourTree behaviourTree)
    {
        // Retrieve actions.
        IDatabase<ArmyAction> armyActionDatabase = Databases.GetDatabase<ArmyAction>(false);

        ArmyAction action;
        if (armyActionDatabase.TryGetValue((StaticString)"ArmyActionDestroyRegionBuilding", out action))
        {
            // The "as" cast yields null when the entry exists but is not this action type.
            this.armyActionDestroyRegionBuilding = (action as ArmyAction_DestroyRegionBuilding);
        }

        return base.Initialize(behaviourTree);
    }

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        if (armyActionDestroyRegionBuilding == null)
            return State.Failure;

        Army army;
        // Any result other than None ends the node with Failure; that code is not copied into
        // ErrorCode here.
        if (this.GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army) != AIArmyMission.AIArmyMissionErrorCode.None)
            return State.Failure;

        var maximumActionPoints = army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
        var currentActionPoints = army.GetPropertyValue(SimulationProperties.ActionPointsSpent);
        var requiredActionPoints = this.armyActionDestroyRegionBuilding.GetCostInActionPoints();
        // The army needs at least spent plus cost. With a maximum of 4, 2 spent
        // and a cost of 2, the check passes.
        if (maximumActionPoints < (currentActionPoints + requiredActionPoints))
        {
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.ArmyActionPointsExhausted;
            return State.Failure;
        }

        // Any cooldown left above zero fails the node without setting an error code.
        var cooldownDuration = this.armyActionDestroyRegionBuilding.ComputeRemainingCooldownDuration(army);
        if (cooldownDuration > 0f)
            return State.Failure;
        

        // A missing list variable fails without an error code, while a list of another type or an
        // empty list sets NoTargetFound.
        if (!aiBehaviorTree.Variables.ContainsKey((StaticString)TargetListVarName))
            return State.Failure;

        List<IWorldPositionable> targetsList = aiBehaviorTree.Variables[(StaticString)TargetListVarName] as List<IWorldPositionable>;
        if (targetsList == null)
        {
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.NoTargetFound;
            return State.Failure;
        }

        if (targetsList.Count == 0)
        {
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.NoTargetFound;
            return State.Failure;
        }

        float closestDistance = float.MaxValue;
        PointOfInterest closestPOI = null;

        DepartmentOfForeignAffairs foreignAffairsDepartment = army.Empire.GetAgency<DepartmentOfForeignAffairs>();

        IWorldPositionningService worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();

        for (int index = 0; index < targetsList.Count; index++)
        {
            PointOfInterest pointOfInterest = targetsList[index] as PointOfInterest;
            if (pointOfInterest == null)
                continue;

            if (pointOfInterest.PointOfInterestImprovement == null)
                continue;

            StaticString category = ((ICategoryProvider)pointOfInterest).Category;
            if (StaticString.IsNullOrEmpty(category))
                continue;

            // A null category list on the action accepts every category.
            if (this.armyActionDestroyRegionBuilding.PointOfInterestCategories == null || Enumerable.Contains(this.armyActionDestroyRegionBuilding.PointOfInterestCategories, category))
            {
                // Points in a region with a city are skipped unless that city's empire is an
                // enemy; points in regions with no city are kept.
                if (pointOfInterest.Region.City != null && !foreignAffairsDepartment.IsEnnemy(pointOfInterest.Region.City.Empire))
                {
                    continue;
                }

                float distance = worldPositionningService.GetDistance(army.WorldPosition, pointOfInterest.WorldPosition);
                // Because the test is ">=", the later entry wins a tie: with two points both at
                // distance 3, the second replaces the first.
                if (closestDistance >= distance)
                {
                    closestDistance = distance;
                    closestPOI = pointOfInterest;
                }
            }
        }

        if (closestPOI != null)
        {
            // An existing output variable is overwritten, otherwise it is added.
            if (aiBehaviorTree.Variables.ContainsKey((StaticString)Output_TargetVarName))
                aiBehaviorTree.Variables[(StaticString)Output_TargetVarName] = closestPOI;
            else
                aiBehaviorTree.Variables.Add((StaticString)Output_TargetVarName, closestPOI);
            return State.Success;
        }

        // Reached when no candidate passed every filter; no error code is set.
        return State.Failure;
    }
    #endregion
}
