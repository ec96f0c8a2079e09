/*
 * Locks or unlocks a named interaction on a set of points of interest by posting a server order
 * for the quest initiator. Initialize turns the quest variable named by TargetVarName into a GUID
 * array only while that array is null. Execute then sends the array with the chosen option each
 * time it runs.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System;
using Cyrotor.Unity.Game;
using System.Xml.Serialization;

public class QuestBehaviourTreeNode_Action_LockInteraction : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_LockInteraction()
	{
		this.TargetVarName = string.Empty;
		this.InteractionName = string.Empty;
		this.TargetsGUID = null;
		this.Option = QuestBehaviourTreeNode_Action_LockInteraction.InteractionLockOption.Unlock;
	}

	[Flags]
	public enum InteractionLockOption
	{
		Lock,
		Unlock
	}

	[XmlAttribute("InteractionLockOption")]
	public QuestBehaviourTreeNode_Action_LockInteraction.InteractionLockOption Option { get; set; }

	[XmlAttribute("TargetVarName")]
	public string TargetVarName { get; set; }

	[XmlAttribute("InteractionName")]
	public string InteractionName { get; set; }

	[XmlElement]
	public ulong[] TargetsGUID { get; set; }

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		if (this.TargetsGUID != null)
		{
			// Any option other than Lock, including the default Unlock, sends false.
			bool lockInteraction = this.Option == QuestBehaviourTreeNode_Action_LockInteraction.InteractionLockOption.Lock;
			OrderLockInteraction order = new OrderLockInteraction(questBehaviour.Initiator.Index, this.TargetsGUID, lockInteraction, this.InteractionName);
			questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// An empty InteractionName makes initialization fail, so no order is ever posted without
		// one.
		if (this.InteractionName == string.Empty)
		{
			return false;
		}
		// A non-null TargetsGUID, such as one restored with the quest, skips the variable lookup
		// so the stored targets are reused.
		if (this.TargetsGUID == null)
		{
			IEnumerable<PointOfInterest> pointsOfInterest;
			if (!questBehaviour.TryGetQuestVariableValueByName<PointOfInterest>(new StaticString(this.TargetVarName), out pointsOfInterest))
			{
				return false;
			}
			int targetCount = pointsOfInterest.Count<PointOfInterest>();
			this.TargetsGUID = new ulong[targetCount];
			int targetIndex = 0;
			foreach (PointOfInterest pointOfInterest in pointsOfInterest)
			{
				// A single invalid GUID fails the whole initialization.
				if (!pointOfInterest.GUID.IsValid)
				{
					return false;
				}
				this.TargetsGUID[targetIndex] = (ulong)pointOfInterest.GUID;
				targetIndex++;
			}
		}
		return base.Initialize(questBehaviour);
	}
}
