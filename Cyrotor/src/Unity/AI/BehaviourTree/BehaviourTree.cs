namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Executes a tree of nodes from its root. The nodes are initialized with the tree before the first execution
    /// (again after the root changes or the tree is reset). A tree made from a definition's root gets its own copy of
    /// the nodes, which keep their running state.
    /// </summary>
    public class BehaviourTree
    {
        private BehaviourTreeNode root;

        private bool initialized;

        public BehaviourTree()
        {
        }

        public BehaviourTree(BehaviourTreeNode root, bool clone)
        {
            this.Root = (clone && root != null) ? root.Clone() : root;
        }

        public BehaviourTreeNode Root
        {
            get
            {
                return this.root;
            }

            set
            {
                this.root = value;
                this.initialized = false;
            }
        }

        /// <summary>
        /// Executes the root once; a tree without a root, or whose nodes fail to initialize, fails.
        /// </summary>
        public virtual State Execute(params object[] parameters)
        {
            if (this.root == null)
            {
                return State.Failure;
            }

            if (!this.initialized)
            {
                this.initialized = true;
                if (!this.root.Initialize(this))
                {
                    this.LogError("The nodes of the tree failed to initialize.");
                    return State.Failure;
                }
            }

            return this.root.Execute(this, parameters);
        }

        /// <summary>
        /// Starts the tree over: the controllers go back to their first child and the nodes are initialized again.
        /// </summary>
        public virtual void Reset()
        {
            if (this.root != null)
            {
                this.root.Reset();
            }

            this.initialized = false;
        }

        public virtual void Release()
        {
            if (this.root != null)
            {
                this.root.Release();
            }

            this.initialized = false;
        }

        public void LogError(string format, params object[] args)
        {
            Diagnostics.Diagnostics.LogError("[" + this.GetType().Name + "] " + format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarning("[" + this.GetType().Name + "] " + ((args == null || args.Length == 0) ? format : string.Format(format, args)));
        }
    }
}
