/*
 * Points a quest at an empire through its index, which alone decides equality and is written as
 * the EmpireIndex attribute of an Empire element.
 */
using Cyrotor.Xml;
using System;

public class QuestTargetEmpire : QuestTarget
{
	public int EmpireIndex;

	public QuestTargetEmpire()
	{
	}

	public QuestTargetEmpire(Empire empire)
	{
		this.EmpireIndex = empire.Index;
	}

	public override bool Equals(QuestTarget other)
	{
		// A region or entity target holding the same integer never matches, because the type is
		// checked first.
		if (!(other is QuestTargetEmpire))
		{
			return false;
		}
		QuestTargetEmpire questTargetEmpire = other as QuestTargetEmpire;
		return this.EmpireIndex == questTargetEmpire.EmpireIndex;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.EmpireIndex = reader.GetAttribute<int>("EmpireIndex");
		reader.ReadStartElement();
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("Empire");
		writer.WriteAttributeString<int>("EmpireIndex", this.EmpireIndex);
		writer.WriteEndElement();
	}
}
