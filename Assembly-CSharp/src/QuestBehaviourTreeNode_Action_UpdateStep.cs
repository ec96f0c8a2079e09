/*
 * Changes one quest step's state, found by name. Execute looks up the step index on the quest and
 * pushes a QuestInstruction_UpdateStep with the state and the HideRewards flag.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_Action_UpdateStep : QuestBehaviourTreeNode_Action
{
	/// <summary>
	/// Serializes StepName, a StaticString, as a plain string attribute by converting in both
	/// directions.
	/// </summary>
	[XmlAttribute("StepName")]
	public string XmlSerializableStepName
	{
		get
		{
			return this.StepName;
		}
		set
		{
			this.StepName = value;
		}
	}

	[XmlIgnore]
	public StaticString StepName
	{
		get;
		set;
	}

	[XmlAttribute]
	public QuestState State
	{
		get;
		set;
	}

	[XmlAttribute]
	public bool HideRewards
	{
		get;
		set;
	}

	public QuestBehaviourTreeNode_Action_UpdateStep()
	{
		this.HideRewards = false;
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		int stepIndexByName = questBehaviour.Quest.GetStepIndexByName(this.StepName);
		// An index of -1 means no step has that name, so the node fails and pushes nothing.
		if (stepIndexByName != -1)
		{
			QuestInstruction_UpdateStep instruction = new QuestInstruction_UpdateStep(stepIndexByName, this.State, this.HideRewards);
			questBehaviour.Push(instruction);
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}
}
