/*
 * Base for tree nodes: each runs on shared data per Behave call, keeps its last result, can be
 * reset and can describe itself for debugging.
 */
namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public abstract class BehaviorNode<T>
    {
        public BehaviorNode()
        {
        }

        public BehaviorNodeReturnCode LastReturnCode { get; protected set; }

        public abstract BehaviorNodeReturnCode Behave(T behaviorData);

        public abstract void Reset();

        public abstract BehaviorNodeDebug DumpDebug();
    }
}
