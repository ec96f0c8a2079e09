using System.Xml.Serialization;

namespace Cyrotor.Unity.AI.Amas.Simulation
{
    /// <summary>
    /// The definition of an agent that reads a simulation property of its context (PropertyName, the agent's name when
    /// empty). For a normalized agent the property is placed between MinimumValue and MaximumValue, or the value of
    /// the MaximumPropertyName property when one is named. A <see cref="SimulationNormalizedAgent"/> by default.
    /// </summary>
    [XmlRoot("SimulationAgent"), XmlType("SimulationAgent")]
    public class SimulationAgentDefinition : AgentDefinition
    {
        public SimulationAgentDefinition()
        {
            this.AssemblyQualifiedName = typeof(SimulationNormalizedAgent).AssemblyQualifiedName;
            this.MaximumValue = 1f;
        }

        [XmlAttribute]
        public string PropertyName { get; set; }

        [XmlAttribute]
        public float MinimumValue { get; set; }

        [XmlAttribute]
        public float MaximumValue { get; set; }

        [XmlAttribute]
        public string MaximumPropertyName { get; set; }
    }
}
