using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
    /// <summary>
    /// A modifier with one operand: <c>&lt;SingleSimulationModifierDescriptor TargetProperty="CityFood" Operation="Flat" Value="2"/&gt;</c>.
    /// </summary>
    public class SingleSimulationModifierDescriptor : SimulationModifierDescriptor
    {
        private string value;

        public SingleSimulationModifierDescriptor()
        {
            this.PrecomputedValue = 0f;
        }

        /// <summary>
        /// Gets the operand: a float, or the StaticString name of a property.
        /// </summary>
        [XmlIgnore]
        public object PrecomputedValue { get; private set; }

        [XmlAttribute("Value")]
        public string XmlSerializableValue
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                this.PrecomputedValue = SimulationModifierDescriptor.Precompute(value);
            }
        }

        public override float ComputeValue(SimulationObject target, SimulationObject source, SimulationPropertyRefreshContext context)
        {
            return this.Evaluate(this.PrecomputedValue, target, source, context);
        }
    }
}
