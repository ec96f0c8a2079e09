/*
 * Holds a pair of integer bounds, StartValue and EndValue, read from XML attributes.
 */
using System.Xml.Serialization;

public class QuestStepProgressionRange
{
	public QuestStepProgressionRange()
	{
	}

	[XmlAttribute]
	public int EndValue { get; set; }

	[XmlAttribute]
	public int StartValue { get; set; }
}
