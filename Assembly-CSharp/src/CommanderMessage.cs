/*
 * A blackboard message on the Empire layer that carries a region index and a commander category.
 * Both are stored as integer XML attributes alongside the base message data.
 */
using Cyrotor.Unity.AI;
using Cyrotor.Xml;

public class CommanderMessage : BlackboardMessage
{
	public AICommanderMissionDefinition.AICommanderCategory CommanderCategory {
		get;
		set;
	}

	public int RegionIndex {
		get;
		set;
	}

	public CommanderMessage() : base(BlackboardLayerID.Empire)
	{
		base.TimeOut = int.MinValue;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
		// The category is written as its integer value, so it is cast back from the same attribute
		// name that WriteXml uses.
		this.CommanderCategory = (AICommanderMissionDefinition.AICommanderCategory)reader.GetAttribute<int>("CommanderCategory");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
		writer.WriteAttributeString<int>("CommanderCategory", (int)this.CommanderCategory);
	}
}
