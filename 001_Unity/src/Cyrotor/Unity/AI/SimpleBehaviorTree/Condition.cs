/*
 * Leaf node that turns a predicate on the tree's data into success or failure. It does not report
 * Running, so a parent composite either moves on or stops at it within the same tick.
 */
using System;

namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public class Condition<T> : BehaviorNode<T>
    {
        private Func<T, bool> conditionFunc;

        public Condition(Func<T, bool> func) : base()
        {
            this.conditionFunc = func;
        }

        public override BehaviorNodeReturnCode Behave(T behaviorData)
        {
            try
            {
                bool condition = this.conditionFunc.Invoke(behaviorData);

                if (condition)
                {
                    this.LastReturnCode = BehaviorNodeReturnCode.Success;
                }
                else
                {
                    this.LastReturnCode = BehaviorNodeReturnCode.Failure;
                }
            }
            catch (Exception ex)
            {
                // A throwing predicate counts as false, so a Sequence stops here and a Selector
                // tries its next child.
                this.LastReturnCode = BehaviorNodeReturnCode.Failure;
                Diagnostics.LogError(ex.ToString());
            }

            return this.LastReturnCode;
        }

        public override void Reset()
        {
            this.LastReturnCode = BehaviorNodeReturnCode.Unkown;
        }

        public override BehaviorNodeDebug DumpDebug()
        {
            // The node is named after the predicate's method, so the dump shows which check ran.
            BehaviorNodeDebug debugNode = new BehaviorNodeDebug() { Children = null, NodeName = this.conditionFunc.Method.Name, NodeState = this.LastReturnCode.ToString() };
            return debugNode;
        }
    }
}
