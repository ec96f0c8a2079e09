/*
 * Records the turn at which a timer starts into a quest variable named TimerVarName, creating that
 * variable if it is absent. Initialize restores a saved start turn and caches the current game.
 * Execute then overwrites the start turn with the current turn, and Release drops the cached game.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_StartTimer : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_StartTimer()
	{
		// -1 marks that no start turn has been recorded yet.
		this.TurnAtTimerStart = -1;
	}

	[XmlAttribute("Output_TimerVarName")]
	public string TimerVarName { get; set; }

	[XmlElement]
	public int TurnAtTimerStart { get; set; }

	public override void Release()
	{
		base.Release();
		this.game = null;
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		this.SetStartTime(questBehaviour, this.game.Turn);
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// A saved start turn is written back into the variable before the game lookup, so the
		// variable is restored even if initialization then fails.
		if (this.TurnAtTimerStart != -1)
		{
			this.SetStartTime(questBehaviour, this.TurnAtTimerStart);
		}
		IGameService service = Services.GetService<IGameService>();
		if (service == null || service.Game == null)
		{
			return false;
		}
		this.game = (service.Game as Game);
		return !(this.game == null) && base.Initialize(questBehaviour);
	}

	protected void SetStartTime(QuestBehaviour questBehaviour, int turnAtTimerStart)
	{
		QuestVariable questVariable = questBehaviour.GetQuestVariableByName(new StaticString(this.TimerVarName));
		if (questVariable == null)
		{
			questVariable = new QuestVariable(this.TimerVarName);
			questBehaviour.QuestVariables.Add(questVariable);
		}
		this.TurnAtTimerStart = turnAtTimerStart;
		questVariable.Object = turnAtTimerStart;
	}

	[XmlIgnore]
	protected Game game;
}
