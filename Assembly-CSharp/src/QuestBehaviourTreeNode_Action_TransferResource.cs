/*
 * Posts an order that transfers an amount of a resource for the quest's initiating empire. The
 * resource name and amount come from XML or, when unset, from quest variables. Initialize fills
 * any unset value before the node runs. Execute then builds an OrderTransferResources from the
 * initiator's Index and posts it through the server player controller.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public class QuestBehaviourTreeNode_Action_TransferResource : QuestBehaviourTreeNode_Action
{
	[XmlAttribute("ResourceNameVarName")]
	public string ResourceNameVarName
	{
		get;
		set;
	}

	[XmlAttribute("AmountVarName")]
	public string AmountVarName
	{
		get;
		set;
	}

	[XmlElement]
	public string ResourceName
	{
		get;
		set;
	}

	[XmlElement]
	public int Amount
	{
		get;
		set;
	}

	/// <summary>
	/// An empty ResourceName and an Amount of -1 mark the values as unset, so Initialize reads them
	/// from the named quest variables instead.
	/// </summary>
	public QuestBehaviourTreeNode_Action_TransferResource()
	{
		this.ResourceName = string.Empty;
		this.Amount = -1;
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		// When the name is empty no order is posted, but the node still reports Success.
		if (!string.IsNullOrEmpty(this.ResourceName))
		{
			OrderTransferResources order = new OrderTransferResources(questBehaviour.Initiator.Index, this.ResourceName, this.Amount);
			questBehaviour.Initiator.PlayerControllers.Server.PostOrder(order);
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (string.IsNullOrEmpty(this.ResourceName))
		{
			string value;
			// The variable is first read as a plain string. If that lookup fails, it is read again
			// as a droppable, which must be a non-empty DroppableString.
			if (questBehaviour.TryGetQuestVariableValueByName<string>(this.ResourceNameVarName, out value))
			{
				if (string.IsNullOrEmpty(value))
				{
					return false;
				}
				this.ResourceName = value;
			}
			else
			{
				IDroppable droppable;
				if (!questBehaviour.TryGetQuestVariableValueByName<IDroppable>(this.ResourceNameVarName, out droppable))
				{
					return false;
				}
				DroppableString droppableString = droppable as DroppableString;
				if (droppableString == null || string.IsNullOrEmpty(droppableString.Value))
				{
					return false;
				}
				this.ResourceName = droppableString.Value;
			}
		}
		// An Amount of -1 written in XML is also treated as unset and is replaced by the register
		// variable's value.
		if (this.Amount == -1)
		{
			QuestRegisterVariable questRegisterVariable;
			if (!questBehaviour.TryGetQuestVariableValueByName<QuestRegisterVariable>(this.AmountVarName, out questRegisterVariable))
			{
				return false;
			}
			if (questRegisterVariable == null)
			{
				return false;
			}
			this.Amount = questRegisterVariable.Value;
		}
		return base.Initialize(questBehaviour);
	}
}
