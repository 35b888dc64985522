namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Runs its children one after the other: it fails at the first child that fails, waits on a
    /// child that is not finished, and succeeds once every child has succeeded.
    /// </summary>
    public class BehaviourTreeNode_Sequence : BehaviourTreeNode_Controller
    {
        public BehaviourTreeNode_Sequence()
        {
        }

        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            return this.ExecuteInSequence(behaviourTree, parameters);
        }
    }
}
