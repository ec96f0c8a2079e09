namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Runs its children in order until one does not fail: succeeds when one succeeds, runs while one runs (and goes on
    /// with it at the next execution), fails when all failed.
    /// </summary>
    public class BehaviourTreeNode_Selector : BehaviourTreeNode_Controller
    {
        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            return this.RunChildren(behaviourTree, parameters, State.Failure);
        }
    }
}
