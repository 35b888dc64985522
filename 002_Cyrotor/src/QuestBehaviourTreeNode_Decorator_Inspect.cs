/*
 * Narrows the interact-with decorator to events named by interactionName. Any other interaction
 * fails before the base class runs, so no quest variables, step marks or XP come from it.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_Inspect : QuestBehaviourTreeNode_Decorator_InteractWith
{
    protected static string interactionName = "ArmyActionSearch";

    protected override State Execute(QuestBehaviour questBehaviour, EventInteractWith e, params object[] parameters)
    {
        if (e.InteractionName == interactionName)
        {
            return base.Execute(questBehaviour, e, parameters);
        }

        return State.Failure;
    }
}
