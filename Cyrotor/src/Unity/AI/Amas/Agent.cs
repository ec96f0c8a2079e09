using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// An agent of an <see cref="AgentGroup"/>. At each reset of the AMAS it computes its initial value (which becomes
    /// its value), at each pass of a run its value; after each it updates its criticity from its curve. Subclasses
    /// call the base first, then set ValueInit or Value.
    /// </summary>
    public class Agent
    {
        private CriticityCurveDefinition curve;

        public Agent()
        {
            this.CriticityMax = new Criticity(0f);
        }

        public AgentDefinition AgentDefinition { get; private set; }

        public AgentGroup ParentGroup { get; private set; }

        public object ContextObject
        {
            get { return this.ParentGroup == null ? null : this.ParentGroup.ContextObject; }
        }

        public StaticString Name
        {
            get { return this.AgentDefinition.Name; }
        }

        public bool Enable { get; set; }

        public float Value { get; set; }

        public float ValueInit { get; set; }

        public float ValueMin { get; protected set; }

        public float ValueMax { get; protected set; }

        public Criticity CriticityMax { get; private set; }

        public virtual void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            if (agentDefinition == null)
            {
                throw new ArgumentNullException("agentDefinition");
            }

            this.AgentDefinition = agentDefinition;
            this.ParentGroup = parentGroup;
            this.ValueMin = agentDefinition.ValueMin;
            this.ValueMax = agentDefinition.ValueMax;
            this.Enable = true;
        }

        /// <summary>
        /// Makes the agent take the criticity curve of that name (an unknown name is logged and keeps the curve).
        /// </summary>
        public void LoadCurve(string curveReference)
        {
            IDatabase<CriticityCurveDefinition> database = Databases.GetDatabase<CriticityCurveDefinition>(false);
            CriticityCurveDefinition definition;
            if (database != null && database.TryGetValue(curveReference, out definition))
            {
                this.curve = definition;
                this.UpdateCriticity();
                return;
            }

            Diagnostics.Diagnostics.LogError("[Amas] Agent {0}: no criticity curve {1}.", this.Name, curveReference);
        }

        /// <summary>
        /// Starts a new evaluation: the agent is enabled again, its value and criticity back at the minimum.
        /// </summary>
        public virtual void Reset()
        {
            this.Enable = true;
            this.ValueInit = this.ValueMin;
            this.Value = this.ValueMin;
            this.CriticityMax = new Criticity(0f);
        }

        public virtual void Release()
        {
            this.ParentGroup = null;
            this.curve = null;
        }

        internal void InitializeValue()
        {
            this.ComputeInitValue();
            this.Value = this.ValueInit;
            this.UpdateCriticity();
        }

        internal void UpdateValue()
        {
            this.ComputeValue();
            this.UpdateCriticity();
        }

        /// <summary>
        /// Keeps the initial value within the agent's range.
        /// </summary>
        protected virtual void ComputeInitValue()
        {
            this.ValueInit = System.Math.Max(this.ValueMin, System.Math.Min(this.ValueInit, this.ValueMax));
        }

        /// <summary>
        /// Keeps the value within the agent's range.
        /// </summary>
        protected virtual void ComputeValue()
        {
            this.Value = System.Math.Max(this.ValueMin, System.Math.Min(this.Value, this.ValueMax));
        }

        private void UpdateCriticity()
        {
            float range = this.ValueMax - this.ValueMin;
            float normalized = range > 0f ? (this.Value - this.ValueMin) / range : 0f;
            this.CriticityMax = new Criticity(this.curve == null ? normalized : this.curve.Evaluate(normalized));
        }
    }
}
