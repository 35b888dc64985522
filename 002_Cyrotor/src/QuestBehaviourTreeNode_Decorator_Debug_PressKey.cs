/*
 * Succeeds for any game event whose name equals the shared static Debug_PressKey name, and fails
 * for every other event that reaches this node.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_Decorator_Debug_PressKey : QuestBehaviourTreeNode_Decorator<GameEvent>
{
    public static StaticString Name = "Debug_PressKey";

    public QuestBehaviourTreeNode_Decorator_Debug_PressKey()
    {
    }

    protected override State Execute(QuestBehaviour questBehaviour, GameEvent e, params object[] parameters)
    {
        if (e.EventName == Name)
        {
            return State.Success;
        }
        return State.Failure;
    }
}
