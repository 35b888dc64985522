/*
 * Composite that runs its children in order and succeeds only when every child succeeds. It stops
 * at the first child that fails or is still running. A running child is remembered by its index,
 * so the next Behave resumes there without re-running children that already succeeded; any other
 * previous result starts again from the first child. Unlike the selector, an exception from a
 * child fails the whole sequence at once.
 */
using System;

namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public class Sequence<T> : BehaviorNode<T>
    {
        private BehaviorNode<T>[] children;

        /// <summary>
        /// Position of the child to run next, kept across ticks only while the sequence itself is
        /// Running.
        /// </summary>
        private int currentChildrenIndex;

        public Sequence(params BehaviorNode<T>[] children) : base()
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
            // With children A, B and C, if A succeeded and B returned Running, the index stays 1
            // and A is not run again on the next tick.
            if (base.LastReturnCode != BehaviorNodeReturnCode.Running)
            {
                this.currentChildrenIndex = 0;
                base.LastReturnCode = BehaviorNodeReturnCode.Unkown;
            }

            while (this.currentChildrenIndex < this.children.Length)
            {
                try
                {
                    BehaviorNodeReturnCode childCode = this.children[currentChildrenIndex].Behave(behaviorData);

                    // Failure ends the sequence for this tick; Running pauses it here so the same
                    // child is called again next time.
                    if (childCode == BehaviorNodeReturnCode.Failure || childCode == BehaviorNodeReturnCode.Running)
                    {
                        base.LastReturnCode = childCode;
                        return base.LastReturnCode;
                    }
                }
                catch (Exception ex)
                {
                    // The index is left where it was, but since the result is not Running, the
                    // next Behave restarts from the first child.
                    base.LastReturnCode = BehaviorNodeReturnCode.Failure;
                    Diagnostics.LogError(ex.ToString());
                    return base.LastReturnCode;
                }

                this.currentChildrenIndex++;
            }

            // All children succeeded; an empty array also lands here, so an empty sequence
            // succeeds.
            base.LastReturnCode = BehaviorNodeReturnCode.Success;
            return base.LastReturnCode;
        }

        public override void Reset()
        {
            base.LastReturnCode = BehaviorNodeReturnCode.Unkown;
            this.currentChildrenIndex = 0;

            // Resets every descendant, so none of them resumes from a stale running position.
            for (int i = 0; i < this.children.Length; i++)
            {
                this.children[i].Reset();
            }
        }

        public override BehaviorNodeDebug DumpDebug()
        {
            BehaviorNodeDebug debugNode = new BehaviorNodeDebug() { Children = new BehaviorNodeDebug[this.children.Length], NodeName = "Sequence", NodeState = this.LastReturnCode.ToString() };

            for (int i = 0; i < this.children.Length; i++)
            {
                debugNode.Children[i] = this.children[i].DumpDebug();
            }

            return debugNode;
        }
    }
}
