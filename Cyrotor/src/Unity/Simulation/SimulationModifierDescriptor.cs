using System.Globalization;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A change that a descriptor makes to a property of the objects its path selects.
    /// </summary>
    /// <remarks>
    /// The path is read from the object that holds the descriptor (its first token is checked against that object's
    /// tags, each next one against a child's); no path means the holder itself. An operand is a number or the name of a
    /// property, read on the object whose property is computed, or on the holder when IsBindOnSource is set.
    /// </remarks>
    public abstract class SimulationModifierDescriptor
    {
        protected SimulationModifierDescriptor()
        {
            this.Path = new SimulationPath(string.Empty);
        }

        /// <summary>
        /// What a modifier does with its operand; a property applies its modifiers in this order, each operation on the
        /// value the ones before it left.
        /// </summary>
        public enum ModifierOperation
        {
            /// <summary>Adds the operand.</summary>
            Flat,

            /// <summary>Adds the operand times the value that the percent modifiers start from (0.1 is 10%).</summary>
            Percent,

            /// <summary>Multiplies by the operand.</summary>
            Multiplication,

            /// <summary>Replaces the value by the operand.</summary>
            Force,

            /// <summary>Raises the value to the operand if it is below it.</summary>
            Minimum,

            /// <summary>Lowers the value to the operand if it is above it.</summary>
            Maximum,

            /// <summary>Changes nothing.</summary>
            Ignore
        }

        [XmlIgnore]
        public StaticString TargetPropertyName { get; set; }

        [XmlAttribute]
        public ModifierOperation Operation { get; set; }

        [XmlIgnore]
        public SimulationPath Path { get; set; }

        [XmlAttribute]
        public bool IsBindOnSource { get; set; }

        [XmlAttribute("TargetProperty")]
        public string XmlSerializableTargetPropertyName
        {
            get { return this.TargetPropertyName; }
            set { this.TargetPropertyName = value; }
        }

        [XmlAttribute("Path")]
        public string XmlSerializablePath
        {
            get { return this.Path.ToString(); }
            set { this.Path = new SimulationPath(value); }
        }

        /// <summary>
        /// Computes the operand for the target (the object whose property is computed) and the source (the object that
        /// holds the descriptor; may be null).
        /// </summary>
        public abstract float ComputeValue(SimulationObject target, SimulationObject source, SimulationPropertyRefreshContext context);

        /// <summary>
        /// Gets a number, or the property name that the text names.
        /// </summary>
        protected static object Precompute(string text)
        {
            float value;
            if (string.IsNullOrEmpty(text))
            {
                return 0f;
            }

            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (object)value : new StaticString(text.Trim());
        }

        protected float Evaluate(object precomputedValue, SimulationObject target, SimulationObject source, SimulationPropertyRefreshContext context)
        {
            StaticString propertyName = precomputedValue as StaticString;
            if (object.ReferenceEquals(propertyName, null))
            {
                return (float)precomputedValue;
            }

            SimulationObject simulationObject = this.IsBindOnSource && source != null ? source : target;
            return simulationObject == null ? 0f : context.GetValue(simulationObject, propertyName);
        }
    }
}
