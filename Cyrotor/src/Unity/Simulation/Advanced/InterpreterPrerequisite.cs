/*
 * Parses its formula once, when the XML text is set, and runs the stored tokens on each check, so
 * an unreadable formula throws when set. It holds when the result is the bool true, flipped by
 * Inverted.
 */
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>
    /// Holds when its formula gives true in the context:
    /// <c>&lt;InterpreterPrerequisite&gt;$(Population) &gt;= 3&lt;/InterpreterPrerequisite&gt;</c>.
    /// </summary>
    public class InterpreterPrerequisite : Prerequisite
    {
        private string formula = string.Empty;
        /// <summary>
        /// Empty until a formula is set: Execute then gives null and the check fails unless
        /// Inverted.
        /// </summary>
        private object[] tokens = new object[0];

        [XmlText]
        public string XmlSerializableFormula
        {
            get
            {
                return this.formula;
            }

            set
            {
                this.formula = value;
                this.tokens = Interpreter.InfixTransform(value);
            }
        }

        public override bool Check(SimulationObject simulationObject)
        {
            return this.Check(new InterpreterContext(simulationObject));
        }

        public override bool Check(InterpreterContext context)
        {
            object result = Interpreter.Execute(this.tokens, context);
            // A non-bool result, such as 5 from "2 + 3", counts as false.
            return (result is bool && (bool)result) != this.Inverted;
        }

        public override string ToString()
        {
            return this.formula;
        }
    }
}
