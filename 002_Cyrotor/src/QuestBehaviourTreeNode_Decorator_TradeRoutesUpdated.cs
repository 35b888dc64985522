/*
 * Succeeds on every trade-route update event, with no filtering of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_Decorator_TradeRoutesUpdated : QuestBehaviourTreeNode_Decorator<EventTradeRoutesUpdated>
{
    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventTradeRoutesUpdated e, params object[] parameters)
    {
        return Cyrotor.Unity.AI.BehaviourTree.State.Success;
    }
}
