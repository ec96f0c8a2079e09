/*
 * Points a quest at any game entity by its GUID, comparing targets by that number alone and
 * persisting it as a GameEntity element.
 */
using Cyrotor.Xml;

public class QuestTargetGameEntity : QuestTarget
{
	public ulong GUID;

	public QuestTargetGameEntity()
	{
	}

	public QuestTargetGameEntity(IGameEntity gameEntity)
	{
		this.GUID = gameEntity.GUID;
	}

	public override bool Equals(QuestTarget other)
	{
		if (!(other is QuestTargetGameEntity))
		{
			return false;
		}
		QuestTargetGameEntity questTargetGameEntity = other as QuestTargetGameEntity;
		return this.GUID == questTargetGameEntity.GUID;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.GUID = reader.GetAttribute<ulong>("GUID");
		// Attributes are taken while the reader still sits on the element; only then is the start
		// tag consumed.
		reader.ReadStartElement();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("GameEntity");
		writer.WriteAttributeString<ulong>("GUID", this.GUID);
		writer.WriteEndElement();
	}
}
