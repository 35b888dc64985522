/*
 * Narrows the inherited interaction decorator to parley interactions. Any other interaction name
 * keeps the node Running without reaching the base checks.
 */
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_Decorator_Talk : QuestBehaviourTreeNode_Decorator_InteractWith
{
    protected static string interactionName = "ArmyActionParley";

    protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, EventInteractWith e, params object[] parameters)
    {
        if (e.InteractionName == interactionName)
        {
            return base.Execute(questBehaviour, e, parameters);
        }
        return Cyrotor.Unity.AI.BehaviourTree.State.Running;
    }
}
