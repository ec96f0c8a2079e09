/*
 * Holds when its SimulationPath accepts the checked object, and the opposite when Inverted is set;
 * the path is rebuilt from the XML text on each set, and the inherited context check uses the
 * context's simulation object.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// Holds when its path selects an object from the checked one:
    /// <c>&lt;PathPrerequisite Inverted="true"&gt;ClassCity,CityStatusSiege&lt;/PathPrerequisite&gt;</c>.
    /// </summary>
    public class PathPrerequisite : Prerequisite
    {
        private SimulationPath simulationPath = new SimulationPath(string.Empty);

        [XmlText]
        public string XmlSerializablePath
        {
            get { return this.simulationPath.ToString(); }
            set { this.simulationPath = new SimulationPath(value); }
        }

        public override bool Check(SimulationObject simulationObject)
        {
            // Comparing with != turns true into false when Inverted.
            return this.simulationPath.IsSimulationObjectValid(simulationObject) != this.Inverted;
        }

        public override string ToString()
        {
            return this.simulationPath.ToString();
        }
    }
}
