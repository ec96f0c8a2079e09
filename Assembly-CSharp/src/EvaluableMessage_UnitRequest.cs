/*
 * City-layer evaluable message for a unit request: unit model, wanted turn, wanted position and a
 * besieged city identifier. The three scalars are XML attributes written before the base
 * attributes. WantedWorldPosition follows as a child element and is read back from the same place.
 */
using Cyrotor.Xml;

public class EvaluableMessage_UnitRequest : EvaluableMessage
{
	public EvaluableMessage_UnitRequest() : base(BlackboardLayerID.City)
	{}

	public uint UnitModel
	{
		get;
		set;
	}

	public int WantedTurn
	{
		get;
		set;
	}

	public WorldPosition WantedWorldPosition
	{
		get;
		set;
	}

	public GameEntityGUID BesiegedCityGuid
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		UnitModel = reader.GetAttribute<uint>("UnitModel");
		WantedTurn = reader.GetAttribute<int>("WantedTurn");
		BesiegedCityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("BesiegedCityGuid");
		base.ReadXml(reader);
		WantedWorldPosition = reader.ReadElementSerializable<WorldPosition>("WantedWorldPosition");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<uint>("UnitModel", UnitModel);
		writer.WriteAttributeString<int>("WantedTurn", WantedTurn);
		writer.WriteAttributeString<ulong>("BesiegedCityGuid", (ulong)BesiegedCityGuid);
		base.WriteXml(writer);
		// The position goes through an IXmlSerializable local because WriteElementSerializable
		// takes its value by ref.
		Cyrotor.Xml.Serialization.IXmlSerializable wp = WantedWorldPosition;
		writer.WriteElementSerializable<Cyrotor.Xml.Serialization.IXmlSerializable>("WantedWorldPosition", ref wp);
	}
}
