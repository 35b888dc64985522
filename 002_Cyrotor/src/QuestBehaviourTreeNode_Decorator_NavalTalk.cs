/*
 * Narrows the interact-with decorator to events named by InteractionName. Other interactions fail
 * before the base class updates variables, marks steps or grants XP.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Gui;
using Cyrotor.Xml.Serialization;

public class QuestBehaviourTreeNode_Decorator_NavalTalk : QuestBehaviourTreeNode_Decorator_InteractWith
{
    public static string InteractionName = "FleetActionParley";

    protected override State Execute(QuestBehaviour questBehaviour, EventInteractWith e, params object[] parameters)
    {
        if (e.InteractionName == InteractionName)
        {
            return base.Execute(questBehaviour, e, parameters);
        }

        return State.Failure;
    }
}
