using System;
using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// A node that runs child nodes (Sequence, Selector, Parallel, Loop). In data its children are controller elements
    /// or the node types that the database's overrides add to Children.
    /// </summary>
    public abstract class BehaviourTreeNode_Controller : BehaviourTreeNode
    {
        /// <summary>
        /// The index of the child that a running execution goes on with.
        /// </summary>
        protected int currentChild;

        private BehaviourTreeNode[] children = new BehaviourTreeNode[0];

        [XmlElement(Type = typeof(BehaviourTreeNode_Sequence), ElementName = "Controller_Sequence")]
        [XmlElement(Type = typeof(BehaviourTreeNode_Parallel), ElementName = "Controller_Parallel")]
        [XmlElement(Type = typeof(BehaviourTreeNode_Loop), ElementName = "Controller_Loop")]
        [XmlElement(Type = typeof(BehaviourTreeNode_Selector), ElementName = "Controller_Selector")]
        public BehaviourTreeNode[] Children
        {
            get { return this.children; }
            set { this.children = value ?? new BehaviourTreeNode[0]; }
        }

        public override bool Initialize(BehaviourTree behaviourTree)
        {
            this.currentChild = 0;
            return Array.TrueForAll(this.Children, child => child.Initialize(behaviourTree));
        }

        public override void Reset()
        {
            this.currentChild = 0;
            foreach (BehaviourTreeNode child in this.Children)
            {
                child.Reset();
            }
        }

        public override void Release()
        {
            foreach (BehaviourTreeNode child in this.Children)
            {
                child.Release();
            }
        }

        public override BehaviourTreeNode Clone()
        {
            BehaviourTreeNode_Controller clone = (BehaviourTreeNode_Controller)base.Clone();
            clone.Children = Array.ConvertAll(this.Children, child => child.Clone());
            return clone;
        }

        /// <summary>
        /// Runs the children from the current one while they answer <paramref name="goOn"/>; stops at the first other
        /// answer (keeping a running child as the current one) or answers goOn after the last child.
        /// </summary>
        protected State RunChildren(BehaviourTree behaviourTree, object[] parameters, State goOn)
        {
            while (this.currentChild < this.Children.Length)
            {
                State state = this.Children[this.currentChild].Execute(behaviourTree, parameters);
                if (state == State.Running)
                {
                    return state;
                }

                this.currentChild++;
                if (state != goOn)
                {
                    this.currentChild = 0;
                    return state;
                }
            }

            this.currentChild = 0;
            return goOn;
        }
    }
}
