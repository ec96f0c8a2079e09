/*
 * InterpretedCondition evaluates a condition written as the XML text of its element. Setting that
 * text converts it with Interpreter.InfixTransform into tokens, and Check runs those tokens with
 * Interpreter.Execute. The DefCon context itself is not used; only the interpreter context is
 * used.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;

    public class InterpretedCondition : ICondition
    {
        private object[] interpreterTokens;
        private string initialValue = string.Empty;

        public InterpretedCondition() {}

        #region Properties
        [XmlText]
        public string XmlSerializableInterperterValue
        {
            get { return initialValue; }
            set
            {
                initialValue = value;
                // Tokens are rebuilt on every assignment, so they always follow the latest text.
                this.interpreterTokens = Interpreter.InfixTransform(value);
            }
        }
        #endregion
        public override bool Check(AILayer_Defcon.DefConContext context)
        {
            // The single-argument overload runs the tokens in a new InterpreterContext created
            // with null.
            InterpreterContext interpreterContext = new InterpreterContext(null);
            return this.Check(context, interpreterContext);
        }

        public override bool Check(AILayer_Defcon.DefConContext context, InterpreterContext interpreterContext)
        {
            // A condition whose text was never set passes.
            if (interpreterTokens == null) { return true; }
            object result = Interpreter.Execute(interpreterTokens, interpreterContext);
            // Only a bool result counts. Null or any other type makes the condition false.
            if (result == null || !(result is bool))
            {
                return false;
            }
            bool condition = (bool)result;
            return condition;
        }

        public override string ToString()
        {
            return initialValue;
        }
    }
