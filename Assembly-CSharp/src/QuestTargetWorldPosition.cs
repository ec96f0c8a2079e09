/*
 * Points a quest at a map tile by its row and column, copying both shorts out of a WorldPosition
 * so the target keeps no reference to it. Equality needs both coordinates to match, and XML stores
 * them as attributes of a WorldPosition element.
 */
using Cyrotor.Xml;

public class QuestTargetWorldPosition : QuestTarget
{
	public short Row;

	public short Column;

	public QuestTargetWorldPosition()
	{
	}

	public QuestTargetWorldPosition(WorldPosition worldPosition)
	{
		this.Row = worldPosition.Row;
		this.Column = worldPosition.Column;
	}

	public override bool Equals(QuestTarget other)
	{
		if (!(other is QuestTargetWorldPosition))
		{
			return false;
		}
		QuestTargetWorldPosition questTargetWorldPosition = other as QuestTargetWorldPosition;
		// Row 3, Column 5 matches only another 3,5; a target at 5,3 does not.
		return this.Row == questTargetWorldPosition.Row && this.Column == questTargetWorldPosition.Column;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.Row = reader.GetAttribute<short>("Row");
		this.Column = reader.GetAttribute<short>("Column");
		reader.ReadStartElement();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("WorldPosition");
		writer.WriteAttributeString<short>("Row", this.Row);
		writer.WriteAttributeString<short>("Column", this.Column);
		writer.WriteEndElement();
	}
}
