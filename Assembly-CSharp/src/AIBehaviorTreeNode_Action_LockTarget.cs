/*
 * Locks the behaviour tree's army onto a target entity by posting an OrderLockTarget and then
 * polling for its result over later calls. The first call reads $Army and the variable named by
 * TargetVarName, checks that the target is still in the entity repository, and posts the order.
 * Later calls return Running until Order_TicketRaised sets orderExecuted, then read the ticket's
 * response and clear both fields.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Xml.Serialization;

public class AIBehaviorTreeNode_Action_LockTarget : AIBehaviorTreeNode_Action
{
	public AIBehaviorTreeNode_Action_LockTarget()
	{
		this.TargetVarName = string.Empty;
	}

	[XmlAttribute]
	public string TargetVarName { get; set; }

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		// A held ticket means an earlier call already posted the order, so this call only polls
		// it.
		if (this.ticket != null)
		{
			if (this.orderExecuted)
			{
				PostOrderResponse postOrderResponse = this.ticket.PostOrderResponse;
				// Only a NotProcessed response stops the node, with error code 1; any other
				// response counts as success. Both fields are reset on either outcome so that the
				// next run posts a fresh order.
				if (postOrderResponse != PostOrderResponse.Processed && postOrderResponse == PostOrderResponse.NotProcessed)
				{
					this.orderExecuted = false;
					this.ticket = null;
					aiBehaviorTree.ErrorCode = 1;
					return State.Failure;
				}
				this.orderExecuted = false;
				this.ticket = null;
				return State.Success;
			}
			else
			{
				return State.Running;
			}
		}
		else
		{
			if (!aiBehaviorTree.Variables.ContainsKey((StaticString)"$Army"))
			{
				aiBehaviorTree.LogError("$Army not set", new object[0]);
				return State.Failure;
			}
			Army army = aiBehaviorTree.Variables[(StaticString)"$Army"] as Army;
			if (!aiBehaviorTree.Variables.ContainsKey((StaticString)this.TargetVarName))
			{
				aiBehaviorTree.LogError("${0} not set", new object[]
				{
					this.TargetVarName
				});
				return State.Failure;
			}
			IGameEntity gameEntity = aiBehaviorTree.Variables[(StaticString)this.TargetVarName] as IGameEntity;
			// A target that is null or not world-positionable stops the node without logging or
			// setting an error code.
			if (gameEntity as IWorldPositionable == null)
			{
				return State.Failure;
			}
			IGameService service = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			if (!gameEntityRepositoryService.Contains(gameEntity.GUID))
			{
				aiBehaviorTree.ErrorCode = 10;
				aiBehaviorTree.LogError("Target {0} not found", new object[]
				{
					this.TargetVarName
				});
				return State.Failure;
			}
			this.orderExecuted = false;
			GameEntityGUID targetGameEntityGUID = gameEntity.GUID;
			OrderLockTarget order = new OrderLockTarget(army.Empire.Index, army.GUID, targetGameEntityGUID, true);
			// The ticket stays set and orderExecuted stays false until the ticket is raised.
			aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(order, out this.ticket, new EventHandler<TicketRaisedEventArgs>(this.Order_TicketRaised));
			return State.Running;
		}
	}

	protected override bool Initialize(AIBehaviorTree aiBehaviorTree)
	{
		return base.Initialize(aiBehaviorTree);
	}

	private void Order_TicketRaised(object sender, TicketRaisedEventArgs e)
	{
		this.orderExecuted = true;
	}

	private bool orderExecuted;

	private Ticket ticket;
}
