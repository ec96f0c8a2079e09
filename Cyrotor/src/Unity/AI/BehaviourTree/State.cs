namespace Cyrotor.Unity.AI.BehaviourTree
{
    /// <summary>
    /// What a behaviour tree node (or the tree) answers when it is executed.
    /// </summary>
    public enum State
    {
        Success,
        Failure,
        Running,
    }
}
