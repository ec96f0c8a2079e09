/*
 * Each execution runs every child that has not yet succeeded, recording successes in a flag array
 * that is cleared when the node finishes, is reset or is cloned. A failing child ends the
 * execution at once, so the children after it are not executed in that pass.
 */
namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Executes all its unfinished children at each execution: fails as soon as one fails, succeeds when all have
    /// succeeded, else runs (children that succeeded are not executed again until the node finishes).
    /// </summary>
    public class BehaviourTreeNode_Parallel : BehaviourTreeNode_Controller
    {
        /// <summary>
        /// Flags indexed like Children; null means the next execution starts every child afresh.
        /// </summary>
        private bool[] succeeded;

        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            // A changed child count also rebuilds the array, dropping earlier successes.
            if (this.succeeded == null || this.succeeded.Length != this.Children.Length)
            {
                this.succeeded = new bool[this.Children.Length];
            }

            State result = State.Success;
            for (int index = 0; index < this.Children.Length; index++)
            {
                if (this.succeeded[index])
                {
                    continue;
                }

                State state = this.Children[index].Execute(behaviourTree, parameters);
                if (state == State.Failure)
                {
                    this.succeeded = null;
                    return State.Failure;
                }

                // A running child stays false, so it is executed again next time.
                this.succeeded[index] = state == State.Success;
                if (state == State.Running)
                {
                    result = State.Running;
                }
            }

            if (result == State.Success)
            {
                this.succeeded = null;
            }

            return result;
        }

        public override void Reset()
        {
            base.Reset();
            this.succeeded = null;
        }

        public override BehaviourTreeNode Clone()
        {
            BehaviourTreeNode_Parallel clone = (BehaviourTreeNode_Parallel)base.Clone();
            // MemberwiseClone would share the array, so the clone starts without one.
            clone.succeeded = null;
            return clone;
        }
    }
}
