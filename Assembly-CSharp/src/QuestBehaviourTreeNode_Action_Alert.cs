/*
 * An action node that pushes a QuestInstruction_Alert carrying Message onto the quest behaviour
 * and reports Success; the alert itself is raised when that instruction executes.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Action_Alert : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_Alert()
	{
	}

	[XmlAttribute]
	public string Message { get; set; }

	protected override State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		QuestInstruction_Alert questInstruction_Alert = new QuestInstruction_Alert(Message);
		questBehaviour.Push(questInstruction_Alert);
		return State.Success;
	}
}
