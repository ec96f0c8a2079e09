using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Xml;

/// <summary>
/// A quest as the data describes it: its steps, the variables its queries select when it begins, the prerequisites
/// that its initiator (and other targets) must meet, the triggers (the completion or failure of quests with given
/// tags) that make the quest manager try it, and the behaviour tree that each running quest executes.
/// </summary>
public class QuestDefinition : DatatableElement
{
	public static readonly StaticString TagHidden = "Hidden";

	public QuestDefinition()
	{
		this.Tags = new Tags();
		this.Steps = new QuestStep[0];
		this.Variables = new QuestVariableDefinition[0];
		this.Prerequisites = new QuestPrerequisites[0];
	}

	[XmlIgnore]
	public Tags Tags { get; private set; }

	[XmlAttribute("Tags")]
	public string XmlSerializableTags
	{
		get { return this.Tags.ToString(); }
		set { this.Tags = (Tags)value; }
	}

	[XmlElement("Step")]
	public QuestStep[] Steps { get; set; }

	[XmlElement("Var", typeof(QuestVariableDefinition))]
	[XmlElement("LocalizationVar", typeof(QuestLocalizationVariableDefinition))]
	[XmlElement("DropListVar", typeof(QuestDropListVariableDefinition))]
	public QuestVariableDefinition[] Variables { get; set; }

	[XmlElement("Prerequisites")]
	public QuestPrerequisites[] Prerequisites { get; set; }

	/// <summary>
	/// Gets or sets the triggers; a definition without triggers is tried at the beginning of each turn.
	/// </summary>
	[XmlElement]
	public QuestDefinitionTriggers Triggers { get; set; }

	[XmlElement(Type = typeof(BehaviourTreeNode_Sequence), ElementName = "Controller_Sequence")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Parallel), ElementName = "Controller_Parallel")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Loop), ElementName = "Controller_Loop")]
	[XmlElement(Type = typeof(BehaviourTreeNode_Selector), ElementName = "Controller_Selector")]
	public BehaviourTreeNode Root { get; set; }
}
