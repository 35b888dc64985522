/*
 * Behavior tree leaf that builds an order from the army data, posts it through the empire's AI
 * controller, and reports busy until the ticket callback answers. Behave and OnMessageProcessed
 * share LastReturnCode and messageAnswered: the callback stores the result and sets the flag, and
 * the next Behave returns that result once before posting again.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Game;


public class OrderAction<T> : BehaviorNode<T> where T : ArmyWithTask
{
    private readonly Func<T, Order> orderCreation;
    private bool messageAnswered;

    public OrderAction(Func<T, Order> orderCreation)
    {
        this.orderCreation = orderCreation;
    }

    public override BehaviorNodeReturnCode Behave(T behaviorData)
    {
        // While busy, no second order is posted; once the callback overwrites LastReturnCode, this
        // check no longer holds.
        if (LastReturnCode == BehaviorNodeReturnCode.IsBusy)
        {
            return LastReturnCode;
        }

        // The answer is returned once and the flag cleared, so the following tick creates and
        // posts a fresh order.
        if (messageAnswered)
        {
            messageAnswered = false;
            return LastReturnCode;
        }

        try
        {
            Order order = orderCreation(behaviorData);
            if (order is null)
            {
                return BehaviorNodeReturnCode.Failure;
            }
            Ticket ticket;
            messageAnswered = false;
            behaviorData.Garrison.Empire.PlayerControllers.AI.PostOrder(order, out ticket, OnMessageProcessed);
            LastReturnCode = BehaviorNodeReturnCode.IsBusy;
        }
        catch (Exception exception)
        {
            // Exceptions from order creation or posting are logged and become Failure instead of
            // propagating.
            Diagnostics.LogError(exception.ToString());
            LastReturnCode = BehaviorNodeReturnCode.Failure;
        }
        return LastReturnCode;
    }

    public override void Reset()
    {
        LastReturnCode = BehaviorNodeReturnCode.Unkown;
        messageAnswered = false;
    }

    public override BehaviorNodeDebug DumpDebug()
    {
        BehaviorNodeDebug r = new BehaviorNodeDebug();
        r.Children = null;
        r.NodeName = orderCreation.Method.Name;
        r.NodeState = LastReturnCode.ToString();
        return r;
    }

    private void OnMessageProcessed(object sender, TicketRaisedEventArgs e)
    {
        messageAnswered = true;

        switch (e.Result)
        {
            case PostOrderResponse.Processed:
                LastReturnCode = BehaviorNodeReturnCode.Success;
                return;
            case PostOrderResponse.Unknown:
            case PostOrderResponse.PendingApiPurchase:
            default:
                LastReturnCode = BehaviorNodeReturnCode.Failure;
                break;
        }
    }
}
