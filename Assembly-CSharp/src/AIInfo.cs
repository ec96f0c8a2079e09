/*
 * Describes the AI section of a data definition for XML loading, where each child element name
 * picks the concrete type, so fixed AIParameter and expression-based AIParameterInterpreter
 * entries can mix in one array.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;

public class AIInfo
{
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] AIPrerequisites { get; set; }

	[XmlElement(Type = typeof(AIParameterDefinition), ElementName = "AIParameter")]
	[XmlElement(Type = typeof(AIParameterInterpreterDefinition), ElementName = "AIParameterInterpreter")]
	public Cyrotor.Unity.AI.IAIParameter[] AIParameters { get; set; }
}
