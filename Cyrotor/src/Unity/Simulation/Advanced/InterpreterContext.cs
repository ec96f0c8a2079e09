using System.Collections.Generic;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// What an interpreter formula reads: named registers, then the properties of a simulation object.
    /// </summary>
    public class InterpreterContext
    {
        private readonly Dictionary<StaticString, object> registers = new Dictionary<StaticString, object>();

        public InterpreterContext(SimulationObject simulationObject)
        {
            this.SimulationObject = simulationObject;
        }

        public SimulationObject SimulationObject { get; set; }

        /// <summary>
        /// Sets the register of that name (a number, bool, text or simulation object), replacing its former value.
        /// </summary>
        public void Register(StaticString name, object value)
        {
            this.registers[name] = value;
        }

        /// <summary>
        /// Forgets every register.
        /// </summary>
        public void Clear()
        {
            this.registers.Clear();
        }

        /// <summary>
        /// Gets what $(name) reads: the register of that name, else the property of that name of the simulation object,
        /// else 0; with a property, $(name.property) reads that property of the simulation object in the register.
        /// Names come as string.
        /// </summary>
        internal object Resolve(string name, string property)
        {
            object value;
            if (!this.registers.TryGetValue(name, out value))
            {
                return this.SimulationObject != null && property == null ? this.SimulationObject.GetPropertyValue(name) : 0f;
            }

            if (property != null)
            {
                SimulationObject simulationObject = value as SimulationObject;
                return simulationObject != null ? simulationObject.GetPropertyValue(property) : 0f;
            }

            return value is StaticString ? value.ToString() : value;
        }
    }
}
