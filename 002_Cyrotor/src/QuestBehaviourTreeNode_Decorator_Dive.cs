/*
 * Narrows the interact-with decorator to the fleet dive interaction. Any other interaction name
 * fails at once, and a matching name goes on to the base class's checks.
 */
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Decorator_Dive : QuestBehaviourTreeNode_Decorator_InteractWith
{
    public QuestBehaviourTreeNode_Decorator_Dive()
    {
    }

    protected static string interactionName = "FleetActionDive";

    protected override State Execute(QuestBehaviour questBehaviour, EventInteractWith e, params object[] parameters)
    {
        if (e.InteractionName == interactionName)
        {
            return base.Execute(questBehaviour, e, parameters);
        }
        return State.Failure;
    }
}
