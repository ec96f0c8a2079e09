using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// Runs one state at a time. States are known by type: either registered, or made with their
    /// parameterless constructor when first posted. A posted change is applied on the next Update:
    /// the current state ends, the new one begins with the posted parameters; then the current state
    /// runs, once each Update.
    /// </summary>
    public class FiniteStateMachine
    {
        private readonly Dictionary<Type, FiniteState> states = new Dictionary<Type, FiniteState>();

        private Type postedStateType;

        private object[] postedParameters;

        public event EventHandler<FiniteStateChangeEventArgs> StateChange;

        public FiniteState CurrentState { get; private set; }

        /// <summary>
        /// The type of the state registered last with RegisterInitialState.
        /// </summary>
        public Type InitialStateType { get; private set; }

        public void RegisterState(FiniteState state)
        {
            this.RegisterState(state.GetType(), state);
        }

        public void RegisterState(Type type, FiniteState state)
        {
            this.states[type] = state;
        }

        public void RegisterInitialState(FiniteState state)
        {
            this.RegisterInitialState(state.GetType(), state);
        }

        public void RegisterInitialState(Type type, FiniteState state)
        {
            this.states[type] = state;
            this.InitialStateType = type;
        }

        public void PostStateChange(Type type, params object[] parameters)
        {
            this.postedStateType = type;
            this.postedParameters = parameters;
        }

        public void Update()
        {
            if (this.postedStateType != null)
            {
                Type type = this.postedStateType;
                object[] parameters = this.postedParameters;
                this.postedStateType = null;
                this.postedParameters = null;

                FiniteState state;
                if (!this.states.TryGetValue(type, out state) || state == null)
                {
                    state = (FiniteState)Activator.CreateInstance(type);
                    this.states[type] = state;
                }

                this.EndCurrentState(false);
                this.CurrentState = state;
                state.Begin(parameters);
                this.OnStateChange(FiniteStateChangeAction.Begin, state);
            }

            if (this.CurrentState != null)
            {
                this.CurrentState.Run();
            }
        }

        /// <summary>
        /// Ends the current state as aborted and forgets any posted change.
        /// </summary>
        public void Abort()
        {
            this.postedStateType = null;
            this.postedParameters = null;
            this.EndCurrentState(true);
        }

        /// <summary>
        /// Forgets the registered states, the initial state, the current one and any posted change,
        /// without ending the current state.
        /// </summary>
        public void Clear()
        {
            this.states.Clear();
            this.InitialStateType = null;
            this.CurrentState = null;
            this.postedStateType = null;
            this.postedParameters = null;
        }

        private void EndCurrentState(bool abort)
        {
            FiniteState state = this.CurrentState;
            if (state != null)
            {
                state.End(abort);
                this.CurrentState = null;
                this.OnStateChange(FiniteStateChangeAction.End, state);
            }
        }

        private void OnStateChange(FiniteStateChangeAction action, FiniteState state)
        {
            if (this.StateChange != null)
            {
                this.StateChange(this, new FiniteStateChangeEventArgs(action, state));
            }
        }
    }
}
