/*
 * Resets a quest step's progress counter to the start of its range by pushing a register update
 * for the quest variable that shares the step's name.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class QuestBehaviourTreeNode_Action_ResetStepProgression : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_ResetStepProgression()
	{
		this.StepName = string.Empty;
	}

	[XmlAttribute("StepName")]
	public string StepName { get; set; }

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		this.ResetProgression(questBehaviour);
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// An empty StepName fails initialization before the base class runs.
		return !StaticString.IsNullOrEmpty(new StaticString(this.StepName)) && base.Initialize(questBehaviour);
	}

	protected void ResetProgression(QuestBehaviour questBehaviour)
	{
		if (!StaticString.IsNullOrEmpty(new StaticString(this.StepName)))
		{
			// The step supplies the start value, and a quest variable named StepName must already
			// exist. If the step is missing, has no progression range or has no such variable,
			// nothing is pushed and Execute still succeeds.
			QuestStep questStep = questBehaviour.Quest.QuestDefinition.Steps.FirstOrDefault((QuestStep match) => match.Name == new StaticString(this.StepName));
			if (questStep == null)
			{
				return;
			}
			if (questStep.ProgressionRange == null)
			{
				return;
			}
			QuestVariable questVariable = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == this.StepName);
			if (questVariable == null)
			{
				return;
			}
			questBehaviour.Push(new QuestInstruction_UpdateRegisterVariable(new StaticString(this.StepName), questStep.ProgressionRange.StartValue));
		}
	}
}
