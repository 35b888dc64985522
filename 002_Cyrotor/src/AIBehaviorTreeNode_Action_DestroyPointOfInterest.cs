/*
 * A behavior tree action that makes the army in $Army destroy the improvement on a point of
 * interest, read from the tree variable named by TargetVarName. Initialize fetches the
 * destroy-building action from the ArmyAction database. Execute checks action points, the target,
 * diplomacy and the action's own CanExecute. It waits while the army is a garrison in any
 * encounter, then executes the action, which returns a ticket. Order_TicketRaised sets
 * orderExecuted, and the next Execute returns Success, or Failure with error code 1 for one
 * response, resetting both fields.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

public class AIBehaviorTreeNode_Action_DestroyPointOfInterest : AIBehaviorTreeNode_Action
{
    #region Variables
    /// <summary>
    /// This is filled by Initialize. It stays null if the database has no such entry or the entry
    /// is of another type.
    /// </summary>
    ArmyAction_DestroyRegionBuilding armyActionDestroyRegionBuilding;
    /// <summary>
    /// A reusable list passed by ref to CanExecute for its failure flags. This node never reads it.
    /// </summary>
    List<StaticString> failuresFlags = new List<StaticString>();
    /// <summary>
    /// Set by the ticket-raised handler. Execute reads it to learn that the order has finished.
    /// </summary>
    private bool orderExecuted;
    private Ticket ticket = null;

    #endregion

    #region Properties
    /// <summary>
    /// The name of the tree variable that holds the target point of interest. It is serialized as
    /// an XML attribute.
    /// </summary>
    [XmlAttribute]
    public string TargetVarName { get; set; }

    #endregion

    #region Public Functions
    public override void Release()
    {
        base.Release();
        this.ticket = null;
    }

    #endregion

    #region Protected Functions

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        // While a ticket exists, no checks run. Execute returns Running until the handler marks
        // the order as executed.
        if (this.ticket != null)
        {
            if (this.orderExecuted == true)
            {
                // Both outcomes reset orderExecuted and the ticket, so the node can run again from
                // the start.
                if (this.ticket.PostOrderResponse == Cyrotor.Unity.Game.PostOrderResponse.EmpireHasNoInfiltratePointOfInterestUnlocked)
                {
                    this.orderExecuted = false;
                    this.ticket = null;
                    aiBehaviorTree.ErrorCode = 1;
                    return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
                }
                this.orderExecuted = false;
                this.ticket = null;
                return Cyrotor.Unity.AI.BehaviourTree.State.Success;
            }
            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }

        Army army;
        AIArmyMission.AIArmyMissionErrorCode onMissionError = GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army);
        if (onMissionError != AIArmyMission.AIArmyMissionErrorCode.None)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        // Check action points left
        float maximumNumberOfActionPoints = army.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints);
        float actionPointsSpent = army.GetPropertyValue(SimulationProperties.ActionPointsSpent);
        float costInActionPoints = armyActionDestroyRegionBuilding.GetCostInActionPoints();
        // The comparison is <, so the army only needs at least the cost left.
        // Example: maximum 3, spent 1, cost 2 gives 3 < 3 and passes.
        if (maximumNumberOfActionPoints < actionPointsSpent + costInActionPoints)
        {
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.NotEnoughActionPoint;
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        // A missing variable is logged and fails. A variable of another type fails silently at the
        // null check below.
        if (!aiBehaviorTree.Variables.ContainsKey(TargetVarName))
        {
            aiBehaviorTree.LogError("${0} not set", new object[] { TargetVarName });
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        var targetPointOfInterest = aiBehaviorTree.Variables[TargetVarName] as PointOfInterest;

        if (targetPointOfInterest == null)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        // A point with no improvement has nothing left to destroy, so the goal counts as already
        // met.
        if (targetPointOfInterest.PointOfInterestImprovement == null)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }


        var departmentOfForeignAffairs = army.Empire.GetAgency<DepartmentOfForeignAffairs>();
        // Diplomacy is checked only when the point's region has a city, and that city's empire
        // must be an enemy. A region without a city skips this check.
        if (targetPointOfInterest.Region.City != null)
        {
            if (!departmentOfForeignAffairs.IsEnnemy(targetPointOfInterest.Region.City.Empire))
            {
                return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
            }
        }

        if (!this.armyActionDestroyRegionBuilding.CanExecute(army, ref this.failuresFlags, new object[] { targetPointOfInterest }))
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        var encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
       
        // If the army is a garrison in any encounter, the node returns Running without acting and
        // tries again on the next tick.
        if (encounterRepositoryService != null)
        {
            var encounters = encounterRepositoryService as IEnumerable<Encounter>;

            if (encounters != null)
            {
                if (encounters.Any(encounter => encounter.IsGarrisonInEncounter(army.GUID, false)))
                {
                    return Cyrotor.Unity.AI.BehaviourTree.State.Running;
                }
            }
        }

        // The flag is cleared before executing so that a stale true cannot end the wait early. The
        // ticket comes back through the out parameter.
        this.orderExecuted = false;
        this.armyActionDestroyRegionBuilding.Execute(army, aiBehaviorTree.AICommander.Empire.PlayerControllers.AI, out this.ticket, new EventHandler<TicketRaisedEventArgs>(this.Order_TicketRaised), new object[] { targetPointOfInterest });

        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }

    protected override bool Initialize(AIBehaviorTree aiBehaviorTree)
    {
        IDatabase<ArmyAction> armyActionsDatabase = Databases.GetDatabase<ArmyAction>(false);
        ArmyAction value;
        if (armyActionsDatabase.TryGetValue("ArmyActionDestroyRegionBuilding", out value))
        {
            this.armyActionDestroyRegionBuilding = value as ArmyAction_DestroyRegionBuilding;
        }

        return base.Initialize(aiBehaviorTree);
    }

    #endregion

    #region Events

    /// <summary>
    /// This runs when the ticket is raised. It records only that fact, and the response is read on
    /// the next Execute.
    /// </summary>
    private void Order_TicketRaised(object sender, TicketRaisedEventArgs e)
    {
        this.orderExecuted = true;
    }

    #endregion
}
