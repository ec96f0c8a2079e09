using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// The text of a simulation path that an object must meet (e.g. the stance of a unit body, the slot of an item):
    /// <c>&lt;SimulationPathPrerequisite&gt;../ClassArmy&lt;/SimulationPathPrerequisite&gt;</c>.
    /// </summary>
    public class SimulationPathPrerequisite
    {
        [XmlText]
        public string Path { get; set; }
    }
}
