/*
 * An action that always returns Failure, so a quest tree can force a failed branch with no side
 * effects.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Action_Fail : QuestBehaviourTreeNode_Action
{
	#region Constructors
	public QuestBehaviourTreeNode_Action_Fail()
	{
	}
	#endregion


	#region QuestBehaviourNode_Action

    protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        return State.Failure;
    }
    
	#endregion
}
