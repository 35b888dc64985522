using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Runs its children as a sequence, pass after pass: a pass that fails ends the loop with its
    /// failure; a pass that succeeds starts the next one at the next execution (Running), until
    /// Count passes have succeeded. A negative Count loops until a failure.
    /// </summary>
    public class BehaviourTreeNode_Loop : BehaviourTreeNode_Controller
    {
        private int passCount;

        public BehaviourTreeNode_Loop()
        {
            this.Count = -1;
        }

        [XmlAttribute("Count")]
        public int Count { get; set; }

        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            State state = this.ExecuteInSequence(behaviourTree, parameters);
            if (state != State.Success)
            {
                if (state == State.Failure || state == State.Invalid)
                {
                    this.passCount = 0;
                }

                return state;
            }

            this.passCount++;
            if (this.Count >= 0 && this.passCount >= this.Count)
            {
                this.passCount = 0;
                return State.Success;
            }

            return State.Running;
        }

        public override void Reset()
        {
            base.Reset();
            this.passCount = 0;
        }
    }
}
