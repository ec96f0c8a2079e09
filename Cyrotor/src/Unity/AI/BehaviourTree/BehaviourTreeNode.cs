namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// A node of a <see cref="BehaviourTree"/>. A node that does nothing of its own fails; the game's actions and
    /// decorators override Execute and Initialize.
    /// </summary>
    public class BehaviourTreeNode
    {
        public virtual State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            return State.Failure;
        }

        public virtual bool Initialize(BehaviourTree behaviourTree)
        {
            return true;
        }

        /// <summary>
        /// Forgets the running state of an execution (the controllers' current child).
        /// </summary>
        public virtual void Reset()
        {
        }

        public virtual void Release()
        {
        }

        /// <summary>
        /// Copies the node (and, for a controller, its children) for a tree of its own.
        /// </summary>
        public virtual BehaviourTreeNode Clone()
        {
            return (BehaviourTreeNode)this.MemberwiseClone();
        }
    }
}
