using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A named set of property declarations and modifiers that a simulation object takes on; a row of the
    /// SimulationDescriptor database.
    /// </summary>
    /// <remarks>
    /// An object that holds a descriptor is tagged with the descriptor's name, has the properties it declares, and is
    /// changed, with the objects its modifiers' paths select, by its modifiers:
    /// <code>
    /// &lt;SimulationDescriptor Name="ClassCity" Type="Class"&gt;
    ///   &lt;SimulationPropertyDescriptor Name="Population"/&gt;
    ///   &lt;SingleSimulationModifierDescriptor TargetProperty="CityFood" Operation="Flat" Value="WorkedFood"/&gt;
    /// &lt;/SimulationDescriptor&gt;
    /// </code>
    /// </remarks>
    public class SimulationDescriptor : IDatatableElement
    {
        private SimulationPropertyDescriptor[] simulationPropertyDescriptors = new SimulationPropertyDescriptor[0];
        private SimulationModifierDescriptor[] simulationModifierDescriptors = new SimulationModifierDescriptor[0];

        [XmlIgnore]
        public StaticString Name { get; set; }

        /// <summary>
        /// Gets or sets the kind of the descriptor (e.g. "Class", "DistrictType"); an object holds one descriptor of a
        /// type when the code swaps them.
        /// </summary>
        [XmlIgnore]
        public StaticString Type { get; set; }

        [XmlElement("SimulationPropertyDescriptor")]
        public SimulationPropertyDescriptor[] SimulationPropertyDescriptors
        {
            get { return this.simulationPropertyDescriptors; }
            set { this.simulationPropertyDescriptors = value ?? new SimulationPropertyDescriptor[0]; }
        }

        [XmlElement(typeof(SingleSimulationModifierDescriptor), ElementName = "SingleSimulationModifierDescriptor")]
        [XmlElement(typeof(BinarySimulationModifierDescriptor), ElementName = "BinarySimulationModifierDescriptor")]
        public SimulationModifierDescriptor[] SimulationModifierDescriptors
        {
            get { return this.simulationModifierDescriptors; }
            set { this.simulationModifierDescriptors = value ?? new SimulationModifierDescriptor[0]; }
        }

        [XmlAttribute("Name")]
        public string XmlSerializableName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        [XmlAttribute("Type")]
        public string XmlSerializableType
        {
            get { return this.Type; }
            set { this.Type = value; }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
