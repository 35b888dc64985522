/*
 * A behavior tree action that turns the army stored in $Army into privateers by posting a toggle
 * order, then waits for that order's ticket over later Execute calls. The ticket field carries
 * state between ticks. While it is set, Execute only polls it. Once the ticket is raised, a
 * Processed response gives Success, and any other response gives Failure with InvalidMission.
 * Release clears the ticket.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class AIBehaviorTreeNode_Action_ConvertToPrivateers : AIBehaviorTreeNode_Action
{
    #region Private Parts

    /// <summary>
    /// This is set when the toggle order is posted. While it is non-null, an earlier tick is
    /// waiting for the order's outcome.
    /// </summary>
    private Ticket orderTicket = null;

    #endregion

    #region Public Functions

    public override void Release()
    {
        base.Release();
        this.orderTicket = null;
    }

    #endregion

    #region Protected Functions

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        IGameService gameService = Services.GetService<IGameService>();

        Diagnostics.Assert(gameService != null);

        // A pending order takes priority, so the army lookup below runs only when no order is
        // outstanding.
        if (this.orderTicket != null)
        {
            if (this.orderTicket.Raised == false)
            {
                return Cyrotor.Unity.AI.BehaviourTree.State.Running;
            }

            bool pay = this.orderTicket.PostOrderResponse == Cyrotor.Unity.Game.PostOrderResponse.Processed;
            if (!pay)
            {
                aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.InvalidMission;
                return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
            }

            // Clearing the ticket makes a later run of this node post a new order instead of
            // reading this finished one again.
            this.orderTicket = null;

            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }

        Army army;
        AIArmyMission.AIArmyMissionErrorCode onMissionError = GetArmyUnlessLocked(aiBehaviorTree, "$Army", out army);
        if (onMissionError != AIArmyMission.AIArmyMissionErrorCode.None)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }

        // An army that already has privateer status needs no order.
        if (army.IsPrivateers)
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }

        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        Region region = worldPositionningService.GetRegion(army.WorldPosition);

        // The order is posted only when the army stands in a region whose city belongs to its own
        // empire. A region without a city fails.
        if (region != null && region.City != null && region.City.Empire == army.Empire)
        {
            var orderTogglePrivateers = new OrderTogglePrivateers(army.Empire.Index, army.GUID, true);
            aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(orderTogglePrivateers, out this.orderTicket);

            return Cyrotor.Unity.AI.BehaviourTree.State.Running;
        }
        else
        {
            aiBehaviorTree.ErrorCode = (int)AIArmyMission.AIArmyMissionErrorCode.InvalidMission;
            return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
        }
    }

    #endregion
}
