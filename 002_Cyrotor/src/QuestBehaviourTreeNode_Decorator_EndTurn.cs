/*
 * Succeeds on every end turn event without looking at it, so any such event that reaches this node
 * passes.
 */
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Decorator_EndTurn : QuestBehaviourTreeNode_Decorator<EventEndTurn>
{
    public QuestBehaviourTreeNode_Decorator_EndTurn()
    {
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventEndTurn e, params object[] parameters)
    {
        return State.Success;
    }
}
