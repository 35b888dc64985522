/*
 * Succeeds on a catspaw event only when the empire of the event's army passes the quest initiator
 * filter for this quest, and fails otherwise.
 */
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Decorator_Catspaw : QuestBehaviourTreeNode_Decorator<EventCatspaw>
{
    public QuestBehaviourTreeNode_Decorator_Catspaw()
    {
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventCatspaw e, params object[] parameters)
    {
        if (CheckAgainstQuestInitiatorFilter(questBehaviour, e.Army.Empire, this.QuestInitiatorFilter))
        {
            return State.Success;
        }
        return State.Failure;
    }
}
