namespace Cyrotor.Unity.AI.Amas.Simulation
{
    /// <summary>
    /// A simulation agent whose value is a property value placed on its range: between MinimumValue and MaximumValue
    /// its value goes from ValueMin to ValueMax; UnnormalizedValue turns the value back into a property value.
    /// </summary>
    public class SimulationNormalizedAgent : SimulationAgent
    {
        public float MinimumValue { get; set; }

        public float MaximumValue { get; set; }

        public float UnnormalizedValue
        {
            get
            {
                float range = this.ValueMax - this.ValueMin;
                float ratio = range > 0f ? (this.Value - this.ValueMin) / range : 0f;
                return this.MinimumValue + (ratio * (this.MaximumValue - this.MinimumValue));
            }
        }

        public override void Reset()
        {
            base.Reset();
            SimulationAgentDefinition definition = this.AgentDefinition as SimulationAgentDefinition;
            if (definition == null)
            {
                return;
            }

            this.MinimumValue = definition.MinimumValue;
            this.MaximumValue = definition.MaximumValue;
            if (!string.IsNullOrEmpty(definition.MaximumPropertyName) && this.contextSimulationObject != null)
            {
                this.MaximumValue = this.contextSimulationObject.GetPropertyValue(definition.MaximumPropertyName);
            }
        }

        protected override float Normalize(float propertyValue)
        {
            float range = this.MaximumValue - this.MinimumValue;
            float ratio = range > 0f ? (propertyValue - this.MinimumValue) / range : 0f;
            return this.ValueMin + (ratio * (this.ValueMax - this.ValueMin));
        }
    }
}
