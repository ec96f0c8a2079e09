/*
 * Describes one quest step as read from XML: its name, whether it is always visible, its
 * progression range and any number of Reward elements.
 */
using Cyrotor;
using System.Xml.Serialization;

public class QuestStep
{
	[XmlAttribute]
	public bool AlwaysVisible
	{
		get;
		set;
	}

	[XmlIgnore]
	public StaticString Name
	{
		get;
		private set;
	}

	[XmlElement("Reward", typeof(QuestRewardDefinition))]
	public QuestRewardDefinition[] QuestRewardDefinitions
	{
		get;
		private set;
	}

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		private set
		{
			this.Name = value;
		}
	}

	[XmlElement]
	public QuestStepProgressionRange ProgressionRange
	{
		get;
		set;
	}

	public QuestStep()
	{
	}
}
