/*
 * Unit-specific evaluation adding Compliance and Availability as XML attributes. Both are read by
 * name, so writing Availability first while reading Compliance first causes no mismatch. Both come
 * before the base call.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class ProductionEvaluation_Unit : ProductionEvaluation
{
	public ProductionEvaluation_Unit() : base()
	{}

	public float Compliance
	{
		get;
		set;
	}

	public float Availability
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.Compliance = reader.GetAttribute<float>("Compliance");
		this.Availability = reader.GetAttribute<float>("Availability");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<float>("Availability", this.Availability);
		writer.WriteAttributeString<float>("Compliance", this.Compliance);
		base.WriteXml(writer);
	}
}
