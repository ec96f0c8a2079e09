/*
 * Adds a DropList attribute to a quest variable definition.
 */
using System.Xml.Serialization;

public class QuestDropListVariableDefinition : QuestVariableDefinition
{
	[XmlAttribute("DropList")]
	public string DropList
	{
		get;
		set;
	}

	public QuestDropListVariableDefinition()
	{
	}
}
