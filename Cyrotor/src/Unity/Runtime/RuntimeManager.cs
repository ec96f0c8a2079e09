/*
 * Supplies the runtime service by creating the runtime during service binding, driving its state
 * machine from Update and logging every state change. The runtime is null before binding and after
 * release, and Update skips those frames.
 */
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime
{
    /// <summary>
    /// Gives the runtime service: holds the runtime, updates its state machine each frame and logs
    /// the runtime state changes.
    /// </summary>
    public class RuntimeManager : Manager, IRuntimeService
    {
        public Runtime Runtime { get; private set; }

        public override IEnumerator BindServices()
        {
            // The base binding runs first; the runtime and its change handler are in place before
            // the service is registered, so no caller gets a runtime without logging attached.
            yield return base.BindServices();
            this.Runtime = new Runtime();
            this.Runtime.FiniteStateMachine.StateChange += this.FiniteStateMachine_StateChange;
            Services.AddService<IRuntimeService>(this);
        }

        protected override void Releasing()
        {
            if (this.Runtime != null)
            {
                // Abort runs while the handler is still attached, so any state change it raises is
                // still logged.
                this.Runtime.FiniteStateMachine.Abort();
                this.Runtime.FiniteStateMachine.StateChange -= this.FiniteStateMachine_StateChange;
                this.Runtime = null;
            }

            base.Releasing();
        }

        private void Update()
        {
            if (this.Runtime != null)
            {
                this.Runtime.FiniteStateMachine.Update();
            }
        }

        private void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs e)
        {
            Diagnostics.Diagnostics.Log("[Runtime] {0} {1}.", e.Action, e.State.GetType().Name);
        }
    }
}
