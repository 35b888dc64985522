/*
 * Succeeds on a village dissent event only when it passes the quest initiator filter, its
 * instigator is this quest's initiator, and it is not the second event flagged as self dissent.
 */
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Decorator_Dissent : QuestBehaviourTreeNode_Decorator<EventVillageDissent>
{
    public QuestBehaviourTreeNode_Decorator_Dissent()
    {
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventVillageDissent e, params object[] parameters)
    {
        if (CheckAgainstQuestInitiatorFilter(questBehaviour, e, this.QuestInitiatorFilter) &&
            e.Instigator == questBehaviour.Initiator &&
            !e.IsSecondEventAsSelfDissent)
        {
            return State.Success;
        }
        return State.Failure;
    }
}
