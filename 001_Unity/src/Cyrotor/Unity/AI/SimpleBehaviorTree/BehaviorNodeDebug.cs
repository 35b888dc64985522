/*
 * Plain snapshot of a node for display: its name, last state, child snapshots and a fold flag.
 */
namespace Cyrotor.Unity.AI.SimpleBehaviorTree
{
    public class BehaviorNodeDebug
    {
        public BehaviorNodeDebug() { }

        public bool IsFoldout { get; set; }

        public string NodeName { get; set; }

        public string NodeState { get; set; }

        public BehaviorNodeDebug[] Children { get; set; }
    }
}
