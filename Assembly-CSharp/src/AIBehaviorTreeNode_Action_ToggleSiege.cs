/*
 * Runs a behaviour-tree step that makes an army start or lift a siege of a city. The army comes
 * from the "$Army" variable and the city from the variable named by TargetVarName. Once both check
 * out, the step posts an OrderToggleSiege and returns Running. The ticket callback then sets
 * orderExecuted, and a later call returns Success or Failure and clears both fields so the node
 * can run again.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using BehaviourTreeState = Cyrotor.Unity.AI.BehaviourTree.State;

public class AIBehaviorTreeNode_Action_ToggleSiege : AIBehaviorTreeNode_Action
{
	/// <summary>
	/// Only Order_TicketRaised sets this, and it is read only while ticket is non-null.
	/// </summary>
	private bool orderExecuted;

	private Ticket ticket;

	[XmlAttribute]
	public string TargetVarName { get; set; }

	[XmlAttribute]
	public string State { get; set; }

	public AIBehaviorTreeNode_Action_ToggleSiege()
	{
		TargetVarName = string.Empty;
		// Only "On" and "Off" are checked below; any other value skips both checks and posts an
		// order with false.
		State = "On";
	}

	public override void Release()
	{
		base.Release();
		ticket = null;
	}

	protected override BehaviourTreeState Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		// A non-null ticket means an order is still pending, so the node stays Running until the
		// callback has fired.
		if (ticket != null)
		{
			if (orderExecuted)
			{
				// Only a preprocess failure counts as failure, with ErrorCode 1; every other
				// response ends in Success.
				if (ticket.PostOrderResponse == PostOrderResponse.PreprocessHasFailed)
				{
					orderExecuted = false;
					ticket = null;
					aiBehaviorTree.ErrorCode = 1;
					return BehaviourTreeState.Failure;
				}
				orderExecuted = false;
				ticket = null;
				return BehaviourTreeState.Success;
			}
			return BehaviourTreeState.Running;
		}
		if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
		{
			aiBehaviorTree.LogError("$Army not set");
			return BehaviourTreeState.Failure;
		}
		Army army = aiBehaviorTree.Variables["$Army"] as Army;
		if (!aiBehaviorTree.Variables.ContainsKey(TargetVarName))
		{
			aiBehaviorTree.LogError("${0} not set", TargetVarName);
			return BehaviourTreeState.Failure;
		}
		IGameEntity gameEntity = aiBehaviorTree.Variables[TargetVarName] as IGameEntity;
		if (!(gameEntity is City))
		{
			aiBehaviorTree.LogError("${0} is not a city", TargetVarName);
			return BehaviourTreeState.Failure;
		}
		City city = gameEntity as City;
		IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameService>().Game.Services.GetService<IGameEntityRepositoryService>();
		// A target that is no longer in the entity repository ends the step as Success, and no
		// order is sent.
		if (!gameEntityRepositoryService.Contains(gameEntity.GUID))
		{
			return BehaviourTreeState.Success;
		}
		if (State == "On")
		{
			// A siege already held by the army's own empire passes, so "On" can be sent again.
			if (city.BesiegingEmpire != null && city.BesiegingEmpire != army.Empire)
			{
				aiBehaviorTree.LogWarning("${0} is already besieged by another empire, {1}.", TargetVarName, city.BesiegingEmpire.Name);
				return BehaviourTreeState.Failure;
			}
		}
		else if (State == "Off" && city.BesiegingEmpire == null)
		{
			aiBehaviorTree.LogWarning("${0} is not besieged", TargetVarName);
			return BehaviourTreeState.Failure;
		}
		// The flag is cleared before posting, so only this order's callback can mark completion.
		orderExecuted = false;
		OrderToggleSiege order = new OrderToggleSiege(army.Empire.Index, city.GUID, army.GUID, State == "On");
		aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(order, out ticket, Order_TicketRaised);
		return BehaviourTreeState.Running;
	}

	private void Order_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		orderExecuted = true;
	}
}
