/*
 * Leaf node that runs a supplied function on the tree's data and reports whatever code that
 * function returns. An exception from the function is logged and turned into a failure instead of
 * being passed on to the parent.
 */
using System;

namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public class Action<T> : BehaviorNode<T>
    {
        private Func<T, BehaviorNodeReturnCode> actionFunc;

        public Action(Func<T, BehaviorNodeReturnCode> actionFunc) : base()
        {
            this.actionFunc = actionFunc;
        }

        public override BehaviorNodeReturnCode Behave(T behaviorData)
        {
            try
            {
                BehaviorNodeReturnCode result = this.actionFunc.Invoke(behaviorData);
                base.LastReturnCode = result;
            }
            catch (Exception ex)
            {
                Diagnostics.LogError(ex.ToString());
                base.LastReturnCode = BehaviorNodeReturnCode.Failure;
            }

            return base.LastReturnCode;
        }

        public override void Reset()
        {
            // Only the stored code is cleared; the node keeps no other per-run state.
            base.LastReturnCode = BehaviorNodeReturnCode.Unkown;
        }

        public override BehaviorNodeDebug DumpDebug()
        {
            // Leaves report no children, and the state shown is the code from the last Behave or
            // Reset.
            BehaviorNodeDebug debugNode = new BehaviorNodeDebug() { Children = null, NodeName = this.actionFunc.Method.Name, NodeState = this.LastReturnCode.ToString() };
            return debugNode;
        }
    }
}
