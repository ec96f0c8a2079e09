/*
 * Succeeds for every begin-turn event it is handed, with no further condition.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class QuestBehaviourTreeNode_Decorator_BeginTurn : QuestBehaviourTreeNode_Decorator<EventBeginTurn>
{
	protected override State Execute(QuestBehaviour questBehaviour, EventBeginTurn e, params object[] parameters)
	{
		return State.Success;
	}
}
