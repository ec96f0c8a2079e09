/*
 * An action node that pushes a QuestInstruction_Debug_Log carrying Message onto the quest
 * behaviour and reports Success whatever the message contains.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Action_Debug_Log : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_Debug_Log()
	{
	}

	[XmlAttribute]
	public string Message { get; set; }

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		QuestInstruction_Debug_Log questInstruction_Debug_Log = new QuestInstruction_Debug_Log(Message);
		questBehaviour.Push(questInstruction_Debug_Log);
		return State.Success;
	}
}
