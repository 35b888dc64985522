using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Base of the nodes that run children. The child at which a controller stopped while it was
    /// not finished is where the next execution resumes.
    /// </summary>
    public abstract class BehaviourTreeNode_Controller : BehaviourTreeNode
    {
        protected int currentChildIndex;

        protected BehaviourTreeNode_Controller()
        {
        }

        [XmlElement(Type = typeof(BehaviourTreeNode_Sequence), ElementName = "Controller_Sequence")]
        [XmlElement(Type = typeof(BehaviourTreeNode_Selector), ElementName = "Controller_Selector")]
        [XmlElement(Type = typeof(BehaviourTreeNode_Parallel), ElementName = "Controller_Parallel")]
        [XmlElement(Type = typeof(BehaviourTreeNode_Loop), ElementName = "Controller_Loop")]
        public BehaviourTreeNode[] Children { get; set; }

        /// <summary>
        /// Every child is initialized, even after one has failed, so that all errors are reported.
        /// </summary>
        public override bool Initialize(BehaviourTree behaviourTree)
        {
            bool result = base.Initialize(behaviourTree);
            if (this.Children != null)
            {
                for (int index = 0; index < this.Children.Length; index++)
                {
                    if (this.Children[index] == null || !this.Children[index].Initialize(behaviourTree))
                    {
                        result = false;
                    }
                }
            }

            return result;
        }

        public override void Reset()
        {
            base.Reset();
            this.currentChildIndex = 0;
            if (this.Children != null)
            {
                for (int index = 0; index < this.Children.Length; index++)
                {
                    if (this.Children[index] != null)
                    {
                        this.Children[index].Reset();
                    }
                }
            }
        }

        public override void Release()
        {
            base.Release();
            if (this.Children != null)
            {
                for (int index = 0; index < this.Children.Length; index++)
                {
                    if (this.Children[index] != null)
                    {
                        this.Children[index].Release();
                    }
                }
            }
        }

        public override object Clone()
        {
            BehaviourTreeNode_Controller clone = (BehaviourTreeNode_Controller)base.Clone();
            if (this.Children != null)
            {
                clone.Children = new BehaviourTreeNode[this.Children.Length];
                for (int index = 0; index < this.Children.Length; index++)
                {
                    clone.Children[index] = (this.Children[index] != null) ? (BehaviourTreeNode)this.Children[index].Clone() : null;
                }
            }

            return clone;
        }

        /// <summary>
        /// Runs the children in order from the current one, as a sequence does: Success moves to the
        /// next child; any other state stops there and is returned, the child being kept for the
        /// next execution unless it failed or was invalid. Success when every child succeeded.
        /// </summary>
        protected State ExecuteInSequence(BehaviourTree behaviourTree, object[] parameters)
        {
            if (this.Children == null)
            {
                return State.Success;
            }

            while (this.currentChildIndex < this.Children.Length)
            {
                State state = this.Children[this.currentChildIndex].Execute(behaviourTree, parameters);
                if (state == State.Success)
                {
                    this.currentChildIndex++;
                    continue;
                }

                if (state == State.Failure || state == State.Invalid)
                {
                    this.currentChildIndex = 0;
                }

                return state;
            }

            this.currentChildIndex = 0;
            return State.Success;
        }
    }
}
