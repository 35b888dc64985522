/*
 * Succeeds as soon as any tutorial FIDS-displayed event reaches it; the event's content is not
 * inspected, and no initialization beyond the base class is added.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The state machine listens a <see cref="EventTutorialFIDSDisplayed"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_Tutorial_FIDSDisplayed : QuestBehaviourTreeNode_Decorator<EventTutorialFIDSDisplayed>
{
    public QuestBehaviourTreeNode_Decorator_Tutorial_FIDSDisplayed()
    {
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventTutorialFIDSDisplayed e, params object[] parameters)
    {
        return State.Success;
    }
}
