namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Runs every unfinished child at each execution: it fails as soon as one child fails, succeeds
    /// once every child has succeeded, and is Running in between. A child that has succeeded is not
    /// run again until the parallel finishes or is reset.
    /// </summary>
    public class BehaviourTreeNode_Parallel : BehaviourTreeNode_Controller
    {
        private bool[] succeeded;

        public BehaviourTreeNode_Parallel()
        {
        }

        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            if (this.Children == null || this.Children.Length == 0)
            {
                return State.Success;
            }

            if (this.succeeded == null || this.succeeded.Length != this.Children.Length)
            {
                this.succeeded = new bool[this.Children.Length];
            }

            bool allSucceeded = true;
            for (int index = 0; index < this.Children.Length; index++)
            {
                if (this.succeeded[index])
                {
                    continue;
                }

                State state = this.Children[index].Execute(behaviourTree, parameters);
                if (state == State.Failure || state == State.Invalid)
                {
                    this.ClearProgress();
                    return state;
                }

                this.succeeded[index] = state == State.Success;
                allSucceeded &= this.succeeded[index];
            }

            if (allSucceeded)
            {
                this.ClearProgress();
                return State.Success;
            }

            return State.Running;
        }

        public override void Reset()
        {
            base.Reset();
            this.ClearProgress();
        }

        public override object Clone()
        {
            BehaviourTreeNode_Parallel clone = (BehaviourTreeNode_Parallel)base.Clone();
            clone.succeeded = null;
            return clone;
        }

        private void ClearProgress()
        {
            if (this.succeeded != null)
            {
                System.Array.Clear(this.succeeded, 0, this.succeeded.Length);
            }
        }
    }
}
