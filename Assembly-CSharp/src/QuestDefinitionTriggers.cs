/*
 * Holds the tag collections read from XML for a quest's completion and failure, each as an
 * optional element.
 */
using System;
using System.Xml.Serialization;

public class QuestDefinitionTriggers
{
	[Serializable]
	public class Collection
	{
		public Cyrotor.Tags Tags
		{
			get;
			set;
		}

		public Collection()
		{
		}
	}

	[XmlElement]
	public QuestDefinitionTriggers.Collection OnQuestCompleted
	{
		get;
		set;
	}

	[XmlElement]
	public QuestDefinitionTriggers.Collection OnQuestFailed
	{
		get;
		set;
	}

	public QuestDefinitionTriggers()
	{
	}
}
