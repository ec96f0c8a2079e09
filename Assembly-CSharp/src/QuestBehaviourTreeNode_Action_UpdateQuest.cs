/*
 * Sets the quest's state when the node runs and always succeeds. It pushes a
 * QuestInstruction_UpdateQuest carrying State and also assigns State to the quest object directly.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Action_UpdateQuest : QuestBehaviourTreeNode_Action
{
	[XmlAttribute]
	public QuestState State
	{
		get;
		set;
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		QuestInstruction_UpdateQuest instruction = new QuestInstruction_UpdateQuest(this.State);
		questBehaviour.Push(instruction);
		questBehaviour.Quest.QuestState = this.State;
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}
}
