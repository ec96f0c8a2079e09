/*
 * City-layer blackboard message holding a city identifier and a preferred-population array. Only
 * CityGuid goes into the XML, as an attribute; PreferedPopulation is not read back by ReadXml.
 */
using Cyrotor.Xml;

public class PreferedPopulationMessage : BlackboardMessage
{
	public PreferedPopulationMessage() : base(BlackboardLayerID.City)
	{}
	public PreferedPopulationMessage(GameEntityGUID cityGuid) : base(BlackboardLayerID.City)
	{
		CityGuid = cityGuid;
	}

	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	public float[] PreferedPopulation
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
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
	}
}
