/*
 * Succeeds once a set number of turns has passed since the turn stored in a timer quest variable.
 * If a localization key is given, it also reports the remaining turns through that variable.
 * Initialize shows the full count first, and each check then recomputes it.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;

public class QuestBehaviourTreeNode_ConditionCheck_TimerEnded : QuestBehaviourTreeNode_ConditionCheck
{
	[XmlAttribute("TimerVarName")]
	public string TimerVarName
	{
		get;
		set;
	}

	[XmlAttribute("TurnCountBeforeTimeOut")]
	public int TurnCountBeforeTimeOut
	{
		get;
		set;
	}

	[XmlAttribute("TimerLocalizationKey")]
	public string TimerLocalizationKey
	{
		get;
		set;
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		QuestVariable questVariableByName = questBehaviour.GetQuestVariableByName(this.TimerVarName);
		if (questVariableByName == null)
		{
			// When there is no timer variable, the condition counts as ended.
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		int startTurn = (int)questVariableByName.Object;
		int turn = questBehaviour.Initiator.PlayerControllers.Client.GameInterface.Game.Turn;
		// Example: stored turn 10, current turn 13 and TurnCountBeforeTimeOut 5 give 3 turns
		// elapsed and 2 remaining, so the check fails. At turn 15, elapsed reaches 5 and the check
		// succeeds with 0 shown. After that, the remaining value goes negative.
		int elapsedTurns = turn - startTurn;
		int remainingTurns = this.TurnCountBeforeTimeOut - elapsedTurns;
		if (!string.IsNullOrEmpty(this.TimerLocalizationKey))
		{
			QuestInstruction_UpdateLocalizationVariable instruction = new QuestInstruction_UpdateLocalizationVariable(this.TimerLocalizationKey, remainingTurns.ToString());
			questBehaviour.Push(instruction);
		}
		if (elapsedTurns >= this.TurnCountBeforeTimeOut)
		{
			return Cyrotor.Unity.AI.BehaviourTree.State.Success;
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}

	public override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (!string.IsNullOrEmpty(this.TimerLocalizationKey))
		{
			QuestInstruction_UpdateLocalizationVariable instruction = new QuestInstruction_UpdateLocalizationVariable(this.TimerLocalizationKey, this.TurnCountBeforeTimeOut.ToString());
			questBehaviour.Push(instruction);
		}
		return base.Initialize(questBehaviour);
	}
}
