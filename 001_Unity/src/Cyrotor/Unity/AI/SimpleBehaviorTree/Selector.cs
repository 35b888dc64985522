/*
 * Composite that tries its children in order until one succeeds or is still running, and fails
 * only when all of them have failed. A running child is remembered by its index, so the next
 * Behave resumes at that child instead of starting over. Any other previous result restarts from
 * the first child. An exception from a child is logged and treated like a failure of that child.
 */
using System;

namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public class Selector<T> : BehaviorNode<T>
    {
        private BehaviorNode<T>[] children;

        /// <summary>
        /// Index of the child to run next; it is kept between ticks only while LastReturnCode is
        /// Running.
        /// </summary>
        private int currentChildrenIndex;

        public Selector(params BehaviorNode<T>[] children) : base()
        {
            this.children = children;
        }

        /// <summary>
        /// The children, in the order they run; trees may set them after construction.
        /// </summary>
        public BehaviorNode<T>[] Children
        {
            get
            {
                return this.children;
            }
            set
            {
                this.children = value;
            }
        }

        public override BehaviorNodeReturnCode Behave(T behaviorData)
        {
            // With children A, B and C, if B returned Running last tick the index is still 1, so A
            // is skipped and B runs again.
            if (base.LastReturnCode != BehaviorNodeReturnCode.Running)
            {
                this.currentChildrenIndex = 0;
                base.LastReturnCode = BehaviorNodeReturnCode.Unkown;
            }

            while (this.currentChildrenIndex < this.children.Length)
            {
                try
                {
                    BehaviorNodeReturnCode childCode = this.children[this.currentChildrenIndex].Behave(behaviorData);

                    // Success or Running stops the scan at once, leaving later children untouched
                    // for this tick.
                    if (childCode == BehaviorNodeReturnCode.Success || childCode == BehaviorNodeReturnCode.Running)
                    {
                        base.LastReturnCode = childCode;
                        return childCode;
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.LogError(ex.ToString());
                }

                // Reached after a child fails or throws, so the next child gets its turn.
                this.currentChildrenIndex++;
            }

            // An empty array also ends here, so a selector with no children fails.
            base.LastReturnCode = BehaviorNodeReturnCode.Failure;
            return base.LastReturnCode;
        }

        public override void Reset()
        {
            this.currentChildrenIndex = 0;
            base.LastReturnCode = BehaviorNodeReturnCode.Unkown;

            // Resets the whole subtree, so a running descendant also forgets its position.
            for (int i = 0; i < children.Length; i++)
            {
                this.children[i].Reset();
            }
        }

        public override BehaviorNodeDebug DumpDebug()
        {
            BehaviorNodeDebug debugNode = new BehaviorNodeDebug() { Children = new BehaviorNodeDebug[this.children.Length], NodeName = "Selector", NodeState = this.LastReturnCode.ToString() };

            for (int i = 0; i < this.children.Length; i++)
            {
                debugNode.Children[i] = this.children[i].DumpDebug();
            }

            return debugNode;
        }
    }
}
