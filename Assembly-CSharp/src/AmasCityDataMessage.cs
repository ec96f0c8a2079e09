/*
 * Carries per-city data on the City blackboard layer: a city identifier plus two float arrays,
 * PopulationRepartitions and ProductionWeights. WriteXml and ReadXml pass both arrays through XML
 * as child elements, each with a Count attribute and that many Value children. The two methods
 * must keep the same element order.
 */
using Cyrotor.Xml;

public class AmasCityDataMessage : BlackboardMessage
{
	public AmasCityDataMessage() : base(BlackboardLayerID.City)
	{}
	public AmasCityDataMessage(GameEntityGUID cityGuid) : base(BlackboardLayerID.City)
	{
		CityGuid = cityGuid;
	}

	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	public float[] PopulationRepartitions
	{
		get;
		set;
	}

	public float[] ProductionWeights
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		base.ReadXml(reader);

		// PopulationRepartitions
		int n = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("PopulationRepartitions");
		this.PopulationRepartitions = new float[n];
		for (int i = 0; i < this.PopulationRepartitions.Length; i++)
		{
			this.PopulationRepartitions[i] = reader.ReadElementString<float>("Value");
		}
		reader.ReadEndElement("PopulationRepartitions");

		// ProductionWeights
		n = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ProductionWeights");
		this.ProductionWeights = new float[n];
		for (int j = 0; j < this.ProductionWeights.Length; j++)
		{
			this.ProductionWeights[j] = reader.ReadElementString<float>("Value");
		}
		reader.ReadEndElement("ProductionWeights");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);

		// PopulationRepartitions
		writer.WriteStartElement("PopulationRepartitions");
		// A null array is written as Count 0 with no Value children, so after reading it comes
		// back as an empty array, not null.
		int count = this.PopulationRepartitions != null ? this.PopulationRepartitions.Length : 0;
		writer.WriteAttributeString<int>("Count", count);
		for (int i = 0; i < count; i++)
		{
			writer.WriteElementString<float>("Value", this.PopulationRepartitions[i]);
		}
		writer.WriteEndElement();

		// ProductionWeights
		writer.WriteStartElement("ProductionWeights");
		count = this.ProductionWeights != null ? this.ProductionWeights.Length : 0;
		writer.WriteAttributeString<int>("Count", count);
		for (int i = 0; i < count; i++)
		{
			writer.WriteElementString<float>("Value", this.ProductionWeights[i]);
		}
		writer.WriteEndElement();
	}
}
