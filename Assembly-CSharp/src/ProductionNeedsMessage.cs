/*
 * City-layer blackboard message carrying a city identifier with the best production turn and cost.
 * ReadXml reads its three attributes before base.ReadXml, and WriteXml adds them after
 * base.WriteXml. All three are attributes, looked up by name.
 */
using Cyrotor.Xml;

public class ProductionNeedsMessage : BlackboardMessage
{
	public ProductionNeedsMessage() : base(BlackboardLayerID.City)
	{}

	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	public int BestProductionTurn
	{
		get;
		set;
	}

	public float BestProductionCost
	{
		get;
		set;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID)reader.GetAttribute<ulong>("CityGuid");
		this.BestProductionTurn = reader.GetAttribute<int>("BestProductionTurn");
		this.BestProductionCost = reader.GetAttribute<float>("BestProductionCost");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)this.CityGuid);
		writer.WriteAttributeString<int>("BestProductionTurn", this.BestProductionTurn);
		writer.WriteAttributeString<float>("BestProductionCost", this.BestProductionCost);
	}
}
