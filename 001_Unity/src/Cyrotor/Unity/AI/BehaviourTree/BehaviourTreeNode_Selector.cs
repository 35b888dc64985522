namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Tries its children one after the other: it succeeds at the first child that succeeds, waits
    /// on a child that is not finished, and fails once every child has failed (or has none).
    /// </summary>
    public class BehaviourTreeNode_Selector : BehaviourTreeNode_Controller
    {
        public BehaviourTreeNode_Selector()
        {
        }

        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            if (this.Children == null)
            {
                return State.Failure;
            }

            while (this.currentChildIndex < this.Children.Length)
            {
                State state = this.Children[this.currentChildIndex].Execute(behaviourTree, parameters);
                if (state == State.Failure)
                {
                    this.currentChildIndex++;
                    continue;
                }

                if (state == State.Success || state == State.Invalid)
                {
                    this.currentChildIndex = 0;
                }

                return state;
            }

            this.currentChildIndex = 0;
            return State.Failure;
        }
    }
}
