/*
 * Holds the root node built by a subclass and forwards Behave, Reset and DumpDebug to it. An
 * exception during a tick is logged and becomes a failure. Initialize has to run first, since Root
 * stays null until then.
 */
using System;

namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public abstract class BehaviorTree<T>
    {
        protected BehaviorTree()
        {
        }

        public BehaviorNode<T> Root { get; private set; }

        public BehaviorNodeReturnCode LastReturnCode { get; private set; }

        public abstract string BehaviorName { get; }

        public virtual BehaviorNodeReturnCode Behave(T behaviorData)
        {
            try
            {
                this.LastReturnCode = this.Root.Behave(behaviorData);
            }
            catch (Exception ex)
            {
                Diagnostics.LogError(ex.ToString());
                this.LastReturnCode = BehaviorNodeReturnCode.Failure;
            }

            return this.LastReturnCode;
        }

        public virtual void Initialize()
        {
            // Calling this again replaces the root with a fresh tree, dropping any running
            // progress.
            this.Root = this.GenerateRoot();
        }

        public virtual void Reset()
        {
            this.Root.Reset();
        }

        public virtual BehaviorNodeDebug DumpDebug()
        {
            return this.Root.DumpDebug();
        }

        protected abstract BehaviorNode<T> GenerateRoot();
    }
}
