namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// Runs its children as a sequence over and over: runs while they succeed (one pass at most an execution), and
    /// fails when one fails.
    /// </summary>
    public class BehaviourTreeNode_Loop : BehaviourTreeNode_Controller
    {
        public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
        {
            State state = this.RunChildren(behaviourTree, parameters, State.Success);
            return state == State.Success ? State.Running : state;
        }
    }
}
