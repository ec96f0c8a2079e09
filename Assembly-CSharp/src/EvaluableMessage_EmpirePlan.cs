/*
 * An empire-layer blackboard message carrying an empire plan definition name and level. It
 * serializes both as XML attributes ahead of the base message content. A new message starts with
 * an empty name and level 0.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xml;


public class EvaluableMessage_EmpirePlan : EvaluableMessage
{
	public StaticString EmpirePlanDefinitionName { get; set; }

	public int EmpirePlanLevel { get; set; }

	public EvaluableMessage_EmpirePlan() : base(BlackboardLayerID.Empire)
	{
		this.EmpirePlanDefinitionName = string.Empty;
		this.EmpirePlanLevel = 0;
	}

	/// <summary>
	/// The attributes are read before base.ReadXml receives the reader.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		this.EmpirePlanDefinitionName = reader.GetAttribute<string>("EmpirePlanDefinitionName");
		this.EmpirePlanLevel = reader.GetAttribute<int>("EmpirePlanLevel");
		base.ReadXml(reader);
	}

	/// <summary>
	/// The attributes are written before the base content because XML attributes must precede any
	/// child content on the element.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<string>("EmpirePlanDefinitionName", (string)this.EmpirePlanDefinitionName);
		writer.WriteAttributeString<int>("EmpirePlanLevel", this.EmpirePlanLevel);
		base.WriteXml(writer);
	}
}
