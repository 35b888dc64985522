/*
 * Succeeds on a quest-completion event only when that quest ended in the Completed state and its
 * definition lacks the hidden tag. Any other completion keeps the node Running.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_Decorator_QuestCompleted : QuestBehaviourTreeNode_Decorator<EventQuestComplete>
{
    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventQuestComplete e, params object[] parameters)
    {
        if (e.Quest.QuestState == QuestState.Completed && !e.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
        {
            return Cyrotor.Unity.AI.BehaviourTree.State.Success;
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }
}
