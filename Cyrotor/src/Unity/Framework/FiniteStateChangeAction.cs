namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Whether a state change event tells of a state that began or one that ended.
    /// </summary>
    public enum FiniteStateChangeAction
    {
        Begin,
        End,
    }
}
