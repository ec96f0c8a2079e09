/*
 * The recruiter of a major empire: on its ExecuteNeeds pass it serves the army requests that the
 * commander missions post on the blackboard (RequestArmyMessage), the highest recruiter level first,
 * each with a free army of the empire (one that no commander mission holds and that carries no
 * settler, which the colonization missions take): the request becomes ArmyAvailable with the army's
 * GUID, and the mission takes the army at its next tick. A request that no army serves gathers the
 * free units of the empire's cities into an army (a regroup commander, AICommander_RegroupArmy, whose
 * mission marks the request ArmyAvailable); without such units it asks the cities for one unit of
 * the empire's first design (EvaluableMessage_UnitRequest). While a colonization commander's mission
 * waits for a settler and the empire has none, it asks the cities for a settler. On its
 * CreateLocalNeeds pass it puts back to Pending the unit requests in progress that the economy layer reset,
 * and keeps those in production on the board (a produced or cancelled request is done and times out).
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;

public class AILayer_ArmyRecruitment : AILayerCommanderController
{
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_ArmyRecruitment_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_ArmyRecruitment_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
	}

	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		foreach (EvaluableMessage_UnitRequest request in this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_UnitRequest>(BlackboardLayerID.City, (EvaluableMessage_UnitRequest match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Reset && match.State == BlackboardMessage.StateValue.Message_InProgress))
		{
			request.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
			request.State = BlackboardMessage.StateValue.Message_InProgress;
			request.TimeOut = 1;
		}
		foreach (EvaluableMessage_UnitRequest request in this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_UnitRequest>(BlackboardLayerID.City, (EvaluableMessage_UnitRequest match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Producing))
		{
			request.TimeOut = 1;
		}
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		IAIDataRepositoryAIHelper aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		DepartmentOfDefense departmentOfDefense = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>();
		IList<City> cities = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>().Cities;
		List<Army> freeArmies = departmentOfDefense.Armies.Where((Army army) => aiDataRepository.GetAIData<AIData_Army>(army.GUID) != null && aiDataRepository.GetAIData<AIData_Army>(army.GUID).CommanderMission == null && !army.Units.Any((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize))).ToList();
		IEnumerable<RequestArmyMessage> requests = this.AIEntity.AIPlayer.Blackboard.GetMessages<RequestArmyMessage>(BlackboardLayerID.Empire, (RequestArmyMessage message) => message.State != BlackboardMessage.StateValue.Message_Canceled && message.ExecutionState == RequestUnitListMessage.RequestUnitListState.Pending);
		foreach (RequestArmyMessage request in requests.OrderByDescending((RequestArmyMessage message) => message.RecruiterLevel).ToList())
		{
			if (freeArmies.Count > 0)
			{
				request.ArmyGUID = freeArmies[0].GUID;
				request.ExecutionState = RequestUnitListMessage.RequestUnitListState.ArmyAvailable;
				freeArmies.RemoveAt(0);
				continue;
			}
			GameEntityGUID[] units = cities.SelectMany((City city) => city.StandardUnits).Where((Unit unit) => aiDataRepository.GetAIData<AIData_Unit>(unit.GUID) != null && aiDataRepository.GetAIData<AIData_Unit>(unit.GUID).Tag == 0u && !unit.CheckUnitAbility(UnitAbility.ReadonlyColonize)).Select((Unit unit) => unit.GUID).ToArray();
			if (units.Length > 0)
			{
				base.AddCommander(new AICommander_RegroupArmy(units, request.ID) { AIPlayer = this.AIEntity.AIPlayer, Empire = this.AIEntity.Empire }, true);
				request.ExecutionState = RequestUnitListMessage.RequestUnitListState.Regrouping;
				continue;
			}
			this.RequestUnit(departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault((UnitDesign design) => !design.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1)));
			break;
		}
		AILayer_Colonization colonization = this.AIEntity.GetLayer<AILayer_Colonization>();
		bool settlerWanted = colonization != null && colonization.AICommanders.Any((AICommander commander) => commander.Missions.Any((AICommanderMission mission) => !mission.AIDataArmyGUID.IsValid));
		if (settlerWanted && !departmentOfDefense.Armies.Concat<IGarrison>(cities.Cast<IGarrison>()).Any((IGarrison garrison) => garrison.StandardUnits.Any((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize))))
		{
			this.RequestUnit(departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().FirstOrDefault((UnitDesign design) => design.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1)));
		}
	}

	/// <summary>
	/// Asks the cities for a unit of the design, unless a request for it is still evaluated or in production.
	/// </summary>
	private void RequestUnit(UnitDesign unitDesign)
	{
		if (unitDesign == null || this.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_UnitRequest>(BlackboardLayerID.City, (EvaluableMessage_UnitRequest match) => match.UnitModel == unitDesign.Model && match.State == BlackboardMessage.StateValue.Message_InProgress).Any())
		{
			return;
		}
		this.AIEntity.AIPlayer.Blackboard.AddMessage(new EvaluableMessage_UnitRequest
		{
			UnitModel = unitDesign.Model,
			MessageScore = 1,
			TimeOut = 1,
			EvaluationState = EvaluableMessage.EvaluableMessageState.Pending,
			State = BlackboardMessage.StateValue.Message_InProgress
		});
	}
}
