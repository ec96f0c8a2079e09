/*
 * Evaluable message on the empire blackboard layer naming a minor faction. The faction name is
 * stored as an XML attribute ahead of the base message content.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;

public class EvaluableMessage_Assimilation : EvaluableMessage
{
	public StaticString MinorFactionName {
		get;
		set;
	}
	public EvaluableMessage_Assimilation() : base(BlackboardLayerID.Empire)
	{
		this.MinorFactionName = string.Empty;
	}
	public override void ReadXml(XmlReader reader)
	{
		// The attribute is read before base.ReadXml moves the reader into the element's content.
		this.MinorFactionName = reader.GetAttribute<string>("MinorFactionName");
		base.ReadXml(reader);
	}
	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<string>("MinorFactionName", this.MinorFactionName);
		base.WriteXml(writer);
	}
}
