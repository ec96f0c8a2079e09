/*
 * Gathers a list of units out of a source garrison (an army, a minor empire garrison or a city)
 * into one army, moves that army next to a destination city, and then transfers its standard units
 * into the city's garrison. SetParameters reads the source GUID and the unit list, and takes the
 * destination from the commander's RequestGarrisonMessage on the blackboard. TryGetArmyData either
 * adopts an existing army directly or posts an OrderTransferGarrisonToNewArmy, whose ticket
 * callback adopts the army it creates. Running drives the "RegroupArmyAt" army mission, and
 * TransferUnits posts the final OrderTransferUnits, whose callback decides success. Along the way
 * the message's ExecutionState reports progress as Regrouping, RegroupingPending or Pending.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AICommanderMission_RegroupGarrison : AICommanderMission
{
	#region Fields
	
	/// <summary>
	/// Counts OrderTransferGarrisonToNewArmy orders whose ticket has not been raised yet. It goes
	/// up when the order is posted and down in both branches of the callback. While it is nonzero,
	/// TryGetArmyData posts no further order.
	/// </summary>
	private int waitingArmies = 0;
	private IWorldPositionningService worldPositionningService;
	private IGameEntityRepositoryService gameEntityRepositoryService;
	
	/// <summary>
	/// Ticket of the OrderTransferUnits posted by TransferUnits. Once it is set, Pending returns
	/// early and no longer marks the message or stops ticking.
	/// </summary>
	private Ticket currentTicket;
	
	#endregion

	#region Constructor and Destructor

	public AICommanderMission_RegroupGarrison() {
	}

	#endregion
	
	#region Properties

	public GameEntityGUID SourceGameEntityGuid
	{
		get;
		set;
	}

	public GameEntityGUID[] UnitGuids
	{
		get;
		set;
	}
	
	public City Destination
	{
		get;
		set;
	}
	
	/// <summary>
	/// The as cast gives null when the commander is of another type.
	/// </summary>
	private AICommander_RegroupGarrison CommanderRegroupArmy { get { return (this.Commander as AICommander_RegroupGarrison); } }

	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Both services are looked up once here and set to null again in Release.
	/// </summary>
	public override void Initialize(AICommander aiCommander)
	{
		base.Initialize(aiCommander);
		var gameService = Services.GetService<IGameService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
	}
	
	/// <summary>
	/// parameters[0] is unboxed and must be a GameEntityGUID, while parameters[1] becomes null if
	/// it is not a GUID array. Destination stays null when the message is missing, the lookup fails
	/// or the entity is not a City, and TryComputeArmyMissionParameter then fails.
	/// </summary>
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
        {
                base.SetParameters(missionDefinition, parameters);
                this.SourceGameEntityGuid = (GameEntityGUID) parameters[0];
                this.UnitGuids = parameters[1] as GameEntityGUID[];
				
				var message = this.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestGarrisonMessageID) as RequestGarrisonMessage;
				if (message == null) {
					return;
				}

				IGameEntity target;
				if (!this.gameEntityRepositoryService.TryGetValue(message.CityGuid ,out target)) {
					return;
				}
				if(target is City) {
					this.Destination = target as City;	
				}
        }

	/// <summary>
	/// Resets Tag to 0 on every listed unit that has AI data, then drops the service references
	/// before the base release.
	/// </summary>
	public override void Release()
	{
		if (UnitGuids != null) {
			AIData_Unit aiDataUnit;
			for (int i = 0; i < UnitGuids.Length; i++) {
				if (aiDataRepository.TryGetAIData(UnitGuids[i], out aiDataUnit)) {
					aiDataUnit.Tag = 0;
				}
			}
		}
		this.gameEntityRepositoryService = null;
		this.worldPositionningService = null;
		base.Release();
	}
	
	/// <summary>
	/// If an army was adopted, it is detached, the GUID is cleared, ticking stops and the army's
	/// Tag returns to 0. The request message then goes back to Pending.
	/// </summary>
	protected override void Fail()
	{
		base.Fail();

		if (AIDataArmyGUID != GameEntityGUID.Zero) {
			AIData_Army aiDataArmy = aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
			aiDataArmy.UnassignCommanderMisison();
			AIDataArmyGUID = GameEntityGUID.Zero;
			this.State = TickableState.NoTick;
			aiDataArmy.Tag = 0;
		}

		RequestGarrisonMessage message = (this.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestGarrisonMessageID) as RequestGarrisonMessage);
		if (message != null) {
			message.ExecutionState = RequestUnitListMessage.RequestUnitListState.Pending;
		}
	}
	
	/// <summary>
	/// Fails at once without a valid source or with an empty unit list. Work happens only while no
	/// army is adopted and no order is in flight. The method returns true only once an army GUID is
	/// known, so it keeps returning false while the new-army order awaits its ticket.
	/// </summary>
	protected override bool TryGetArmyData() {
		if(!SourceGameEntityGuid.IsValid || UnitGuids == null || UnitGuids.Length == 0) {
			this.Completion = AICommanderMissionCompletion.Fail;
			return false;
		}

		if (AIDataArmyGUID == GameEntityGUID.Zero && this.waitingArmies == 0) {

			RequestGarrisonMessage message = (this.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestGarrisonMessageID) as RequestGarrisonMessage);
			if (message != null) {
				message.ExecutionState = RequestUnitListMessage.RequestUnitListState.Regrouping;
			}

			IGameEntity garrisonEntity;
			if (!this.gameEntityRepositoryService.TryGetValue(this.SourceGameEntityGuid, out garrisonEntity)) {
				this.Completion = AICommanderMissionCompletion.Fail;
				return false;
			}

			// Stays Invalid unless a spawn tile is found. The Army branch never sets it, because
			// that army is adopted directly and needs no order.
			WorldPosition targetPosition = WorldPosition.Invalid;
		
			// An existing army is taken only if no other commander mission owns it.
			if (garrisonEntity is Army) {
				AIData_Army aiDataArmy = aiDataRepository.GetAIData<AIData_Army>(garrisonEntity.GUID);
				if (aiDataArmy.CommanderMission != null) {
					this.Completion = AICommanderMissionCompletion.Fail;
					return false;
				}
				AIDataArmyGUID = garrisonEntity.GUID;
				aiDataArmy.AssignCommanderMission(this);
				aiDataArmy.Tag = 3;
			} else if (garrisonEntity is MinorEmpireGarrison) {
				// Looks for the village whose GUID matches the source, falling back to the first
				// village. It then tries up to six neighbour tiles, one per orientation.
				BarbarianCouncil barbarianCouncil;
				barbarianCouncil = this.Commander.Empire.GetAgency<BarbarianCouncil>();
				WorldPosition villageWorldPosition = barbarianCouncil.Villages[0].WorldPosition;
				foreach (var village in barbarianCouncil.Villages) {
					if (village.GUID == this.SourceGameEntityGuid) {
						villageWorldPosition = village.WorldPosition;
						break;
					}
				}
					// Range with integer bounds excludes the upper bound, so the starting
					// orientation is one of 0 to 5. Each failed try rotates one step.
					WorldOrientation orientation = (WorldOrientation) UnityEngine.Random.Range(0, 6);
				for (int i = 0; i < 6; i++) {
					targetPosition = worldPositionningService.GetNeighbourTile(villageWorldPosition, orientation, 1);
					if (targetPosition.IsValid && DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(targetPosition, PathfindingMovementCapacity.Ground)) {
						break;
					}
					orientation = orientation.Rotate(1);
				}
			} else if (garrisonEntity is City) {
				// find a free tile near the city
				City city = garrisonEntity as City;
				// Scans districts ring by ring, at distance 0, then 1, then 2, and the first
				// spawn-valid district at the current distance wins. useCityCenter is reset to
				// true each pass and becomes false only if some eligible district lies at that
				// distance, so the search ends at the first empty ring. Example: districts at
				// distances 0 and 1, none valid, means passes 0 and 1 fail, pass 2 finds no
				// district, the loop exits and targetPosition stays Invalid, so no order is
				// posted.
				bool findTile = true;
				bool useCityCenter = false;
				int distance = 0;
				while (findTile && !useCityCenter) {
					useCityCenter = true;
					for(int i = 0; i < city.Districts.Count; i++) {
						// Don't try to spawn around the city while it is being besieged
						if (city.BesiegingEmpire != null && city.Districts[i].Type == DistrictType.Exploitation) {
							continue;
						}
						if (worldPositionningService.GetDistance(city.WorldPosition, city.Districts[i].WorldPosition) == distance) {
							useCityCenter = false;
							if (DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(city.Districts[i].WorldPosition, PathfindingMovementCapacity.Ground)) {
				            	targetPosition = city.Districts[i].WorldPosition;
								findTile = false;
								useCityCenter = false;
								break;
				            }
						}	
					}
					distance ++;
				}
			}

			// The callback adopts the new army. waitingArmies blocks reposting until that callback
			// runs.
			if (targetPosition.IsValid) {
				Ticket ticket;
				OrderTransferGarrisonToNewArmy order = new OrderTransferGarrisonToNewArmy(this.Commander.Empire.Index, SourceGameEntityGuid, UnitGuids, targetPosition, "Regroup", false);
				this.Commander.Empire.PlayerControllers.Server.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(OrderTransferUnitToNewArmyTicketRaised));
				this.waitingArmies++;
			}
		}
		return AIDataArmyGUID != GameEntityGUID.Zero;
	}
	
	/// <summary>
	/// Passes the destination position as the single parameter of "RegroupArmyAt". The mission
	/// fails when no destination was resolved, and the method returns false while no army is
	/// adopted.
	/// </summary>
	protected override bool TryComputeArmyMissionParameter() {
		if (AIDataArmyGUID != GameEntityGUID.Zero) {
			var parameters = new List<object>();
			if (this.Destination == null) {
				this.Completion = AICommanderMissionCompletion.Fail;
				return false;
			}
			parameters.Add(this.Destination.WorldPosition);
			if (TryCreateArmyMission(this.AIDataArmyGUID, "RegroupArmyAt", parameters)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// With no army the mission is Interrupted. With no army mission it goes back to Initializing.
	/// Otherwise it follows the army mission's completion.
	/// </summary>
	protected override void Running()
	{
		base.Running();
		if(AIDataArmyGUID == GameEntityGUID.Zero) {
			Completion = AICommanderMissionCompletion.Interrupted;
			return;
		}

		var aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
		if(aiDataArmy.ArmyMission == null) {
			Completion = AICommanderMissionCompletion.Initializing;
			return;
		}

		switch(aiDataArmy.ArmyMission.Completion) {
			case AIArmyMission.AIArmyMissionCompletion.Running:
				aiDataArmy.ArmyMission.Tick();
				break;
			case  AIArmyMission.AIArmyMissionCompletion.Fail:
				// check if the unit is close from the City
				if (this.worldPositionningService.GetDistance(this.Destination.WorldPosition, aiDataArmy.Army.WorldPosition) <= 1) {
					this.TransferUnits();
				} else {
					var code = aiDataArmy.ArmyMission.ErrorCode;
					// For these three error codes the army mission is reset and ticking stops,
					// while Completion stays Running and the message waits as RegroupingPending.
					// Any other error fails the commander mission.
					if (code == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached ||
						code == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint ||
						code == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition) {
						aiDataArmy.ResetArmyMission();
						this.State = TickableState.NoTick;

						// Cast to RequestGarrisonMessage; if the stored message is not of that
						// type, the cast gives null and the state is left as it was.
						var message = (this.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestGarrisonMessageID) as RequestGarrisonMessage);
						if (message != null) {
							message.ExecutionState = RequestUnitListMessage.RequestUnitListState.RegroupingPending;
						}
						this.Completion = AICommanderMissionCompletion.Running;
					} else {
						Completion = AICommanderMissionCompletion.Fail;
					}
				}
				break;
			case  AIArmyMission.AIArmyMissionCompletion.Success:
				// A successful move that ends farther away, for example 3 tiles, resets the army
				// mission and returns to Initializing so a new one is built.
				if (this.worldPositionningService.GetDistance(this.Destination.WorldPosition, aiDataArmy.Army.WorldPosition) <= 1) {
					this.TransferUnits();
				} else {
					aiDataArmy.ResetArmyMission();
					this.Completion = AICommanderMissionCompletion.Initializing;
				}
				break;
		}
	}

	/// <summary>
	/// Before any transfer is posted, Pending marks the message RegroupingPending and stops
	/// ticking.
	/// </summary>
	protected override void Pending()
	{
		base.Pending();
		if (this.currentTicket != null) {
			return;
		}
		var message = (this.Commander.AIPlayer.Blackboard.GetMessage(this.CommanderRegroupArmy.RequestGarrisonMessageID) as RequestGarrisonMessage);
		if (message != null) {
			message.ExecutionState = RequestUnitListMessage.RequestUnitListState.RegroupingPending;
		}
		State = TickableState.NoTick;
	}
	
	protected override void Success()
	{
		base.Success();
	}
	
	/// <summary>
	/// Any result other than Processed fails the mission. Otherwise each transferred unit now in
	/// the destination garrison gets Tag 1, and the mission succeeds.
	/// </summary>
	private void OrderTransferUnitToArmyTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if(e.Result != PostOrderResponse.Processed) {
			this.Completion = AICommanderMissionCompletion.Fail;
			return;
		}
		var orderTransferUnit = (e.Order as OrderTransferUnits);
		if (orderTransferUnit != null) {
			AIData_Unit aiDataUnit;
			for (int i = 0; i < orderTransferUnit.TransferedUnitGuids.Length; i++) {
				if (this.aiDataRepository.TryGetAIData(orderTransferUnit.TransferedUnitGuids[i], out aiDataUnit) && aiDataUnit.Unit.Garrison == this.Destination) {
					aiDataUnit.Tag = 1;
				}
			}
		}
		this.Completion = AICommanderMissionCompletion.Success;
	}

	/// <summary>
	/// waitingArmies is decremented on both paths, so a failed order drops it back to zero and,
	/// with Completion at Initializing, TryGetArmyData may post again. On success the new army's
	/// own mission is dropped, it is adopted, and it gets Tag 3 like an army adopted directly.
	/// </summary>
	private void OrderTransferUnitToNewArmyTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if(e.Result != PostOrderResponse.Processed) {
			this.Completion = AICommanderMissionCompletion.Initializing;
			this.waitingArmies--;
			return;
		}
		this.waitingArmies--;
		var orderTransfer = (e.Order as OrderTransferGarrisonToNewArmy);
		var aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(orderTransfer.ArmyGuid);
		if (aiDataArmy != null) {
			aiDataArmy.UnassignArmyMission();
			this.AIDataArmyGUID = aiDataArmy.GameEntity.GUID;
			aiDataArmy.AssignCommanderMission(this);
			aiDataArmy.Tag = 3;
		}
	}

	/// <summary>
	/// Takes units in enumeration order up to the garrison's free slots. Example: maximum 10,
	/// current 7, so 3 free slots, and of 5 candidates only the first 3 are taken. If current
	/// exceeds maximum, freeSlot clamps to 0 and the array is empty.
	/// </summary>
	private void ClampUnitToGarrison(IGarrison currentTarget, IList<Unit> unitListCandidate, out GameEntityGUID[] unitsToGarrison)
	{
		int freeSlot = Math.Max(0, currentTarget.MaximumUnitSlot - currentTarget.CurrentUnitSlot);
		int count = Math.Min(unitListCandidate.Count, freeSlot);
		unitsToGarrison = new GameEntityGUID[count];

		int i = 0;
		foreach (Unit unit in unitListCandidate) {
			if(i == count) {
				break;
			}
			unitsToGarrison[i] = unit.GUID;
			i++;
		}
	}

	/// <summary>
	/// Posts the transfer for the clamped units and waits in Pending for the ticket. If this
	/// mission still owns the army, the army is released with Tag 0. An empty clamp result fails
	/// the mission.
	/// </summary>
	private void TransferUnits()
	{
		AIData_Army aiDataArmy = this.aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
		GameEntityGUID[] unitsToGarrison = null;
		this.ClampUnitToGarrison(this.Destination, aiDataArmy.Army.StandardUnits, out unitsToGarrison);
		if (unitsToGarrison.Length != 0) {
			var order = new OrderTransferUnits(this.Commander.Empire.Index, AIDataArmyGUID, this.Destination.GUID, unitsToGarrison);
			this.Commander.Empire.PlayerControllers.Server.PostOrder(order, out currentTicket, new EventHandler<TicketRaisedEventArgs>(OrderTransferUnitToArmyTicketRaised));
			this.Completion = AICommanderMissionCompletion.Pending;
			if (aiDataArmy.CommanderMission == this) {
				aiDataArmy.UnassignArmyMission();
				aiDataArmy.UnassignCommanderMisison();
				aiDataArmy.Tag = 0;
			}
		} else {
			Completion = AICommanderMissionCompletion.Fail;
		}
	}
	
	#endregion
}
