/*
 * Adapts generic behaviour tree nodes to quest trees. The public overrides cast the tree to
 * QuestBehaviour and forward to protected overloads that subclasses override. A tree of any other
 * type makes Execute return Invalid and Initialize return false, so those overloads only ever
 * receive a QuestBehaviour.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_Action : BehaviourTreeNode
{
	#region BehaviourTreeNode

    public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
    {
        QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;

        if (questBehaviour != null)
        {
            return this.Execute(questBehaviour, parameters);
        }


        return State.Invalid;
    }


    public override bool Initialize(BehaviourTree behaviourTree)
    {
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
        return (questBehaviour != null && this.Initialize(questBehaviour));
    }

	#endregion


	#region QuestBehaviourNode_Action

    /// <summary>
    /// The default action has no side effects and succeeds.
    /// </summary>
    protected virtual State Execute(QuestBehaviour questBehaviour, params object[] parameters)
    {
        return State.Success;
    }


    protected virtual bool Initialize(QuestBehaviour questBehaviour)
    {
        return true;
    }

	#endregion
}
