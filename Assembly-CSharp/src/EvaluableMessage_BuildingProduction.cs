/*
 * City-layer evaluable message describing a candidate building: target city, constructible name,
 * placement and scores. Its XML puts CityGuid, ConstructibleElementName and BuildingScore in
 * attributes ahead of the base attributes, then a BuildingPosition child element after them.
 * BuildingWorldPositionScore is not serialized.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_BuildingProduction : EvaluableMessage
{
	public EvaluableMessage_BuildingProduction() : base(BlackboardLayerID.City)
	{}

	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	public StaticString ConstructibleElementName
	{
		get;
		set;
	}

	public WorldPosition BuildingPosition
	{
		get;
		set;
	}

	public WorldPositionScore BuildingWorldPositionScore
	{
		get;
		set;
	}

	public float BuildingScore
	{
		get;
		set;
	}

	public override bool Release()
	{
		// Drops the reference to the position score so the released message no longer holds it.
		this.BuildingWorldPositionScore = null;
		return base.Release();
	}

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		this.ConstructibleElementName = (StaticString)reader.GetAttribute<string>("ConstructibleElementName");
		this.BuildingScore = reader.GetAttribute<float>("BuildingScore");
		base.ReadXml(reader);
		// The position element is read after base.ReadXml, matching WriteXml, which writes it
		// after the base attributes. Reordering only one side would break the round trip.
		this.BuildingPosition = reader.ReadElementSerializable<WorldPosition>("BuildingPosition");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
		writer.WriteAttributeString<string>("ConstructibleElementName", (string)this.ConstructibleElementName);
		writer.WriteAttributeString<float>("BuildingScore", this.BuildingScore);
		base.WriteXml(writer);
		IXmlSerializable value = this.BuildingPosition;
		writer.WriteElementSerializable<IXmlSerializable>("BuildingPosition", ref value);
	}
}
