using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// A condition of the data (to build, research or act) checked on a simulation object or in an interpreter
    /// context; Inverted makes it hold when the condition does not.
    /// </summary>
    public abstract class Prerequisite
    {
        [XmlAttribute]
        public bool Inverted { get; set; }

        public abstract bool Check(SimulationObject simulationObject);

        /// <summary>
        /// Checks the prerequisite on the simulation object of the context.
        /// </summary>
        public virtual bool Check(InterpreterContext context)
        {
            return this.Check(context.SimulationObject);
        }
    }
}
