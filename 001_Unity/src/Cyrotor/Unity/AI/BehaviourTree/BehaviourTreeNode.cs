using System;

namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Base of every node of a behaviour tree. Nodes are read from XML data, so a tree built from
    /// shared data works on a clone of it; a node holding children clones them as well.
    /// The base node does nothing and succeeds, so that a node without work never stops its tree.
    /// </summary>
    public class BehaviourTreeNode : ICloneable
    {
        public BehaviourTreeNode()
        {
        }

        /// <summary>
        /// Executes the node once for the tree, with the parameters the tree was executed with.
        /// </summary>
        public virtual State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            return State.Success;
        }

        /// <summary>
        /// Prepares the node to run in the tree; false when the node can't run there.
        /// </summary>
        public virtual bool Initialize(BehaviourTree behaviourTree)
        {
            return behaviourTree != null;
        }

        /// <summary>
        /// Brings the node back to the state it had before its first execution.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Drops what the node holds from its tree.
        /// </summary>
        public virtual void Release()
        {
        }

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
