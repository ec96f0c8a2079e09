/*
 * Serializable settings for PopulationReferenceTurnCountAgent. The PopulationReference element
 * text is kept as read and, when non-empty, converted by Interpreter.InfixTransform into tokens
 * that the agent executes. Empty text leaves the tokens null, which the agent reads as 0. The
 * constructor points AssemblyQualifiedName at the agent type.
 */
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

[XmlType("PopulationReferenceTurnCountAgent")]
[XmlRoot("PopulationReferenceTurnCountAgent")]
public class PopulationReferenceTurnCountAgentDefinition : SimulationAgentDefinition
{
	private string initialValue = string.Empty;

    [XmlIgnore]
    public object[] InterpreterTokensValue { get; private set; }

    [XmlElement("PopulationReference")]
    public string SerializableInterpreterValue
    {
        get
        {
            return this.initialValue;
        }
        private set
        {
            this.initialValue = value;
            this.InterpreterTokensValue = (string.IsNullOrEmpty(value) ? null : Interpreter.InfixTransform(value));
        }
    }

	public PopulationReferenceTurnCountAgentDefinition() : base()
	{
        this.AssemblyQualifiedName = "PopulationReferenceTurnCountAgent, Assembly-CSharp";
	}
}
