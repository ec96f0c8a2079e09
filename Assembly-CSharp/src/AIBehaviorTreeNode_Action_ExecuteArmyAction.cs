/*
 * A behaviour-tree action that executes an army action of the database (ArmyActionName) with the
 * tree's army (on the target its TargetVarName variable holds, if any), through the empire's AI player
 * controller, and runs until the order's ticket is raised: it succeeds once the order was processed, else
 * (or when the action posts no order) it fails with error code 1.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class AIBehaviorTreeNode_Action_ExecuteArmyAction : AIBehaviorTreeNode_Action
{
	private Ticket ticket;

	[XmlAttribute]
	public string ArmyActionName { get; set; }

	/// <summary>
	/// The variable that holds the action's target (a village to bribe...), when the action takes one.
	/// </summary>
	[XmlAttribute]
	public string TargetVarName { get; set; }

	public override void Release()
	{
		base.Release();
		this.ticket = null;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		if (this.ticket == null)
		{
			object army;
			ArmyAction armyAction;
			if (!aiBehaviorTree.Variables.TryGetValue("$Army", out army) || !(army is Army) || !Databases.GetDatabase<ArmyAction>(false).TryGetValue(this.ArmyActionName, out armyAction))
			{
				aiBehaviorTree.LogError("$Army or {0} not found", this.ArmyActionName);
				return State.Failure;
			}
			object target;
			armyAction.Execute((Army)army, aiBehaviorTree.AICommander.Empire.PlayerControllers.AI, out this.ticket, null, (!string.IsNullOrEmpty(this.TargetVarName) && aiBehaviorTree.Variables.TryGetValue(this.TargetVarName, out target)) ? new object[] { target } : new object[0]);
			if (this.ticket == null)
			{
				aiBehaviorTree.ErrorCode = 1;
				return State.Failure;
			}
			return State.Running;
		}
		if (!this.ticket.Raised)
		{
			return State.Running;
		}
		bool processed = this.ticket.PostOrderResponse == PostOrderResponse.Processed;
		this.ticket = null;
		if (!processed)
		{
			aiBehaviorTree.ErrorCode = 1;
			return State.Failure;
		}
		return State.Success;
	}
}
