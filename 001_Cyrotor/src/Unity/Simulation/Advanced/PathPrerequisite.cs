using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// Holds when its path selects an object from the checked one:
    /// <c>&lt;PathPrerequisite Inverted="true"&gt;ClassCity,CityStatusSiege&lt;/PathPrerequisite&gt;</c>.
    /// </summary>
    public class PathPrerequisite : Prerequisite
    {
        public PathPrerequisite()
        {
            this.SimulationPath = new SimulationPath(string.Empty);
        }

        [XmlIgnore]
        public SimulationPath SimulationPath { get; private set; }

        [XmlText]
        public string XmlSerializablePath
        {
            get { return this.SimulationPath.ToString(); }
            set { this.SimulationPath = new SimulationPath(value); }
        }

        public override bool Check(SimulationObject simulationObject)
        {
            return this.SimulationPath.IsSimulationObjectValid(simulationObject) != this.Inverted;
        }

        public override string ToString()
        {
            return this.SimulationPath.ToString();
        }
    }
}
