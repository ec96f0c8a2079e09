/*
 * Points a quest at a region by storing only its index; equality and XML persistence both rest on
 * that single integer.
 */
using Cyrotor.Xml;
using System;

public class QuestTargetRegion : QuestTarget
{
	public int RegionIndex;

	public QuestTargetRegion()
	{
	}

	public QuestTargetRegion(Region region)
	{
		this.RegionIndex = region.Index;
	}

	public override bool Equals(QuestTarget other)
	{
		if (!(other is QuestTargetRegion))
		{
			return false;
		}
		QuestTargetRegion questTargetRegion = other as QuestTargetRegion;
		return this.RegionIndex == questTargetRegion.RegionIndex;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
		// The index is read from the attributes before the start element is consumed, since
		// attributes belong to the element the reader is on.
		reader.ReadStartElement();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Region");
		writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
		writer.WriteEndElement();
	}
}
