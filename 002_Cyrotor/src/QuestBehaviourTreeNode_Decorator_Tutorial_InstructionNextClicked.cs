/*
 * Succeeds on any tutorial instruction-next-clicked event it receives. The event is not inspected
 * and there are no settings, so every such click completes the node.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

/// <summary>
/// The state machine listens a <see cref="EventTutorialInstructionNextClicked"/>.
/// </summary>
public class QuestBehaviourTreeNode_Decorator_Tutorial_InstructionNextClicked : QuestBehaviourTreeNode_Decorator<EventTutorialInstructionNextClicked>
{
    public QuestBehaviourTreeNode_Decorator_Tutorial_InstructionNextClicked()
    {
    }

    protected override State Execute(QuestBehaviour questBehaviour, EventTutorialInstructionNextClicked e, params object[] parameters)
    {
        return State.Success;
    }
}
