using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.AI.Amas.Simulation
{
    /// <summary>
    /// An agent about a simulation object: its context's (a SimulationObject or the object of a wrapper such as a city
    /// or an empire). With a <see cref="SimulationAgentDefinition"/> its initial value is the property it names.
    /// </summary>
    public class SimulationAgent : Agent
    {
        protected SimulationObject contextSimulationObject;

        public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            base.Initialize(agentDefinition, parentGroup);
            SimulationObjectWrapper wrapper = this.ContextObject as SimulationObjectWrapper;
            this.contextSimulationObject = wrapper != null ? wrapper.SimulationObject : this.ContextObject as SimulationObject;
        }

        public override void Release()
        {
            this.contextSimulationObject = null;
            base.Release();
        }

        protected override void ComputeInitValue()
        {
            float propertyValue;
            if (this.TryGetPropertyValue(out propertyValue))
            {
                this.ValueInit = this.Normalize(propertyValue);
            }

            base.ComputeInitValue();
        }

        /// <summary>
        /// Gives the agent value of a property value (the value itself).
        /// </summary>
        protected virtual float Normalize(float propertyValue)
        {
            return propertyValue;
        }

        private bool TryGetPropertyValue(out float propertyValue)
        {
            propertyValue = 0f;
            SimulationAgentDefinition definition = this.AgentDefinition as SimulationAgentDefinition;
            if (definition == null || this.contextSimulationObject == null)
            {
                return false;
            }

            StaticString propertyName = string.IsNullOrEmpty(definition.PropertyName) ? this.Name : (StaticString)definition.PropertyName;
            if (!this.contextSimulationObject.ContainsProperty(propertyName))
            {
                return false;
            }

            propertyValue = this.contextSimulationObject.GetPropertyValue(propertyName);
            return true;
        }
    }
}
