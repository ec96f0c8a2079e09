using System;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Tells of a state that began or ended in a FiniteStateMachine.
    /// </summary>
    public class FiniteStateChangeEventArgs : EventArgs
    {
        public FiniteStateChangeEventArgs(FiniteStateChangeAction action, FiniteState state)
        {
            this.Action = action;
            this.State = state;
        }

        public FiniteStateChangeAction Action { get; private set; }

        public FiniteState State { get; private set; }
    }
}
