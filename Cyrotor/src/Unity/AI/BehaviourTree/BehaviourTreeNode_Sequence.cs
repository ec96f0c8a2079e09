namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Runs its children in order until one does not succeed: fails when one fails, runs while one runs (and goes on
    /// with it at the next execution), succeeds when all succeeded.
    /// </summary>
    public class BehaviourTreeNode_Sequence : BehaviourTreeNode_Controller
    {
        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            return this.RunChildren(behaviourTree, parameters, State.Success);
        }
    }
}
