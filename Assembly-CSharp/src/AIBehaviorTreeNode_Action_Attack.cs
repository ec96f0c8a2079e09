/*
 * Drives one attack across several ticks, from the army stored in $Army against the entity named
 * by TargetVarName. With no ticket, Execute validates both variables and waits while either side
 * is in an encounter. It then picks a target GUID, which is a city district or an adjacent entity,
 * and posts an OrderAttack. From then on, ticket and orderExecuted carry the state between calls
 * until the ticket callback fires.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;


/// <summary>
/// Posts one attack order and stays Running until its ticket is raised. Then a failed preprocess
/// gives Failure with ErrorCode 1, and any other response gives Success.
/// </summary>
public class AIBehaviorTreeNode_Action_Attack : AIBehaviorTreeNode_Action {
	/// <summary>
	/// Set by Order_TicketRaised; Execute reads it and resets it once a ticket exists.
	/// </summary>
	private bool orderExecuted;

	/// <summary>
	/// A non-null ticket means an order is in flight, and Execute then takes the waiting branch
	/// instead of the setup branch.
	/// </summary>
	private Ticket ticket;

	public AIBehaviorTreeNode_Action_Attack() {
		this.TargetVarName = string.Empty;
	}

	[XmlAttribute]
	public string TargetVarName {
		get;
		set;
	}

	public override void Release() {
		base.Release();
		// Dropping the ticket makes the next Execute start over and post a fresh order.
		this.ticket = null;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters) {
		if (this.ticket != null) {
			if (this.orderExecuted) {
				if (this.ticket.PostOrderResponse == PostOrderResponse.PreprocessHasFailed) {
					// Both fields are reset before returning, so the next Execute begins a new
					// attack.
					this.orderExecuted = false;
					this.ticket = null;
					aiBehaviorTree.ErrorCode = 1;
					return State.Failure;
				}
				else {
					this.orderExecuted = false;
					this.ticket = null;
					return State.Success;
				}
			}
			else {
				return State.Running;
			}
		}
		else {
			if (!aiBehaviorTree.Variables.ContainsKey("$Army")) {
				aiBehaviorTree.LogError("$Army not set", new object[0]);
				return State.Failure;
			}
			Army army = aiBehaviorTree.Variables["$Army"] as Army;
			if (army == null) {
				aiBehaviorTree.LogError("$Army not set", new object[0]);
				return State.Failure;
			}
			if (!aiBehaviorTree.Variables.ContainsKey(this.TargetVarName)) {
				aiBehaviorTree.LogError("${0} not set", new object[] {
					this.TargetVarName
				});
				return State.Failure;
			}
			IGameEntity gameEntity = aiBehaviorTree.Variables[this.TargetVarName] as IGameEntity;
			// A null target also fails here, because the is test is false for null.
			if (!(gameEntity is IWorldPositionable)) {
				return State.Failure;
			}
			IGameService service = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			// A target no longer in the repository counts as already dealt with, so the node
			// succeeds without attacking.
			if (!gameEntityRepositoryService.Contains(gameEntity.GUID)) {
				return State.Success;
			}
			IEncounterRepositoryService encounterRepositoryService = service.Game.Services.GetService<IEncounterRepositoryService>();
			if (encounterRepositoryService != null) {
				IEnumerable<Encounter> encounters = encounterRepositoryService;
				// While the army or the target is garrisoned in any encounter, the node keeps
				// returning Running instead of posting an order.
				if (encounters != null && (from encounter in encounters
										  where encounter.IsGarrisonInEncounter(army.GUID, false) || encounter.IsGarrisonInEncounter(gameEntity.GUID, false)
										  select encounter).Any<Encounter>()) {
					return State.Running;
				}
			}
			this.orderExecuted = false;
			GameEntityGUID targetGUID = gameEntity.GUID;
			// Cities are attacked through a district: the helper lists districts to interact with
			// from the army's position, and the first one becomes the order's target.
			if (gameEntity is City) {
				IEntityInfoAIHelper entityInfoAIHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
				City city = gameEntity as City;
				List<GameEntityGUID> districtGUIDs = null;
				// A city besieged by a different empire is not attacked.
				if (city.BesiegingEmpire != null && city.BesiegingEmpire != aiBehaviorTree.AICommander.Empire) {
					return State.Failure;
				}
				if (!entityInfoAIHelper.GetListOfDistrictToInteractWith(army.WorldPosition, city, out districtGUIDs)) {
					aiBehaviorTree.ErrorCode = 12;
					return State.Failure;
				}
				targetGUID = districtGUIDs[0];
			}
			else {
				IWorldPositionningService worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
				// Non-city targets must be exactly one tile away. Otherwise ErrorCode 12 is set,
				// the same code used when a city yields no district.
				if (worldPositionningService.GetDistance(army.WorldPosition, (gameEntity as IWorldPositionable).WorldPosition) != 1) {
					aiBehaviorTree.ErrorCode = 12;
					return State.Failure;
				}
			}
			OrderAttack order = new OrderAttack(army.Empire.Index, army.GUID, targetGUID);
			// PostOrder fills this.ticket, so later calls go to the waiting branch. The handler
			// sets orderExecuted when the ticket is raised.
			aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(order, out this.ticket, new EventHandler<TicketRaisedEventArgs>(this.Order_TicketRaised));
			return State.Running;
		}
	}

	private void Order_TicketRaised(object sender, TicketRaisedEventArgs e) {
		this.orderExecuted = true;
	}
}
