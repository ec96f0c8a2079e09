/*
 * Succeeds when every group of prerequisites holds on that group's own target simulation object.
 * Each QuestBehaviourPrerequisites group resolves its target from the quest behaviour and holds an
 * inner array of prerequisites checked against that object. Initialize initializes every group
 * before any checks run.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourTreeNode_ConditionCheck_Prerequisite : QuestBehaviourTreeNode_ConditionCheck
{
	[XmlElement("Prerequisites")]
	public QuestBehaviourPrerequisites[] Prerequisites
	{
		get;
		set;
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		if (this.CheckPrerequisites(questBehaviour))
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	private bool CheckPrerequisites(QuestBehaviour questBehaviour)
	{
		// When there are no groups at all, the condition passes.
		if (this.Prerequisites == null || this.Prerequisites.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			QuestBehaviourPrerequisites questBehaviourPrerequisites = this.Prerequisites[i];
			SimulationObjectWrapper targetSimulationObjectWrapper = questBehaviourPrerequisites.GetTargetSimulationObjectWrapper(questBehaviour);
			// A group whose target or simulation object cannot be resolved fails the whole check.
			// Checking also stops at the first prerequisite that fails.
			if (targetSimulationObjectWrapper == null || targetSimulationObjectWrapper.SimulationObject == null)
			{
				return false;
			}
			for (int j = 0; j < questBehaviourPrerequisites.Prerequisites.Length; j++)
			{
				if (!questBehaviourPrerequisites.Prerequisites[j].Check(targetSimulationObjectWrapper.SimulationObject))
				{
					return false;
				}
			}
		}
		return true;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		// With no groups, true is returned without calling the base Initialize. Otherwise, the
		// first group that fails to initialize stops the rest.
		if (this.Prerequisites == null || this.Prerequisites.Length == 0)
		{
			return true;
		}
		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (!this.Prerequisites[i].Initialize(questBehaviour))
			{
				return false;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
