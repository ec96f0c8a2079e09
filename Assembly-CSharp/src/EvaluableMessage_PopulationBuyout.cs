/*
 * City-layer evaluable message that adds only a target city identifier, stored as a CityGuid
 * attribute ahead of the base attributes on both read and write.
 */
using Cyrotor.Xml;

public class EvaluableMessage_PopulationBuyout : EvaluableMessage
{
	public EvaluableMessage_PopulationBuyout() : base(BlackboardLayerID.City)
	{}

	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
		base.WriteXml(writer);
	}
}
