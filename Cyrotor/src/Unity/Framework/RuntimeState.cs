namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A state of the runtime's state machine (IRuntimeService.Runtime.FiniteStateMachine).
    /// </summary>
    public class RuntimeState : FiniteState
    {
    }
}
