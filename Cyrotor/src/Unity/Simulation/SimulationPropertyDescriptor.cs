using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// The declaration of a property in a simulation descriptor: its base value, its bounds, and how it is computed.
    /// </summary>
    /// <remarks>
    /// <c>&lt;SimulationPropertyDescriptor Name="Population" BaseValue="0" MinValue="0" Composition="Split" IsSealed="false"/&gt;</c>
    /// </remarks>
    public class SimulationPropertyDescriptor
    {
        public SimulationPropertyDescriptor()
        {
            this.MinValue = float.MinValue;
            this.MaxValue = float.MaxValue;
        }

        [XmlIgnore]
        public StaticString Name { get; set; }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlAttribute]
        public float BaseValue { get; set; }

        [XmlAttribute]
        public float MinValue { get; set; }

        [XmlAttribute]
        public float MaxValue { get; set; }

        [XmlAttribute]
        public SimulationPropertyComposition Composition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value is the base value alone: no modifier changes a sealed
        /// property, whose base value the code keeps (e.g. the health that battles take away).
        /// </summary>
        [XmlAttribute]
        public bool IsSealed { get; set; }
    }
}
