namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// A tree of nodes executed from its root. Built from a root that belongs to shared data, the
    /// tree may work on its own copy of that root, since nodes keep their progress between
    /// executions.
    /// </summary>
    public class BehaviourTree
    {
        public BehaviourTree()
        {
        }

        /// <param name="root">The root node.</param>
        /// <param name="cloneRoot">Whether the tree works on a copy of <paramref name="root"/>.</param>
        public BehaviourTree(BehaviourTreeNode root, bool cloneRoot)
        {
            if (root != null && cloneRoot)
            {
                root = (BehaviourTreeNode)root.Clone();
            }

            this.Root = root;
        }

        public BehaviourTreeNode Root { get; set; }

        /// <summary>
        /// Executes the root once; a tree without a root is Invalid.
        /// </summary>
        public virtual State Execute(params object[] parameters)
        {
            if (this.Root == null)
            {
                return State.Invalid;
            }

            return this.Root.Execute(this, parameters);
        }

        /// <summary>
        /// Initializes the nodes for this tree; false when there is no root or a node can't run here.
        /// </summary>
        public virtual bool Initialize()
        {
            if (this.Root == null)
            {
                return false;
            }

            return this.Root.Initialize(this);
        }

        public virtual void Reset()
        {
            if (this.Root != null)
            {
                this.Root.Reset();
            }
        }

        public virtual void Release()
        {
            if (this.Root != null)
            {
                this.Root.Release();
            }
        }

        /// <summary>
        /// Logs an error raised by a node of this tree, prefixed by the tree's type.
        /// </summary>
        public void LogError(string format, params object[] args)
        {
            string message = (args != null && args.Length > 0) ? string.Format(format, args) : format;
            Diagnostics.LogError("[{0}] {1}", this.GetType().Name, message);
        }
    }
}
