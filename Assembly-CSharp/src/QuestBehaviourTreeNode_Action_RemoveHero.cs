/*
 * Removes a hero unit by posting a server order for the quest initiator. The unit GUID is resolved
 * from the quest variable TargetUnitVarName only while the stored GUID is zero.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_RemoveHero : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_RemoveHero()
	{
		this.TargetUnitGUID = 0uL;
	}

	[XmlAttribute("TargetUnitVarName")]
	public string TargetUnitVarName { get; set; }

	[XmlElement]
	public ulong TargetUnitGUID { get; set; }

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		// A zero GUID means no target was resolved, so Execute succeeds without posting anything.
		if (this.TargetUnitGUID != 0uL)
		{
			OrderRemoveHero order = new OrderRemoveHero(questBehaviour.Initiator.Index, (GameEntityGUID)this.TargetUnitGUID);
			questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// Zero doubles as the not-yet-resolved marker, so a GUID already stored with the quest is
		// kept; a missing, null or invalid unit fails initialization.
		if (this.TargetUnitGUID == 0uL)
		{
			Unit variableValue;
			if (!questBehaviour.TryGetQuestVariableValueByName<Unit>(new StaticString(this.TargetUnitVarName), out variableValue))
			{
				return false;
			}
			if (variableValue == null)
			{
				return false;
			}
			if (!variableValue.GUID.IsValid)
			{
				return false;
			}
			this.TargetUnitGUID = (ulong)variableValue.GUID;
		}
		return base.Initialize(questBehaviour);
	}
}
