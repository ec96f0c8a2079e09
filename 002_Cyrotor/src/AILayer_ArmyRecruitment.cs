/*
 * The recruiter of a major empire: on its ExecuteNeeds pass it serves the army requests that the
 * commander missions post on the blackboard (RequestArmyMessage), the highest recruiter level first,
 * each with a free army of the empire (one that no commander mission holds and that carries no
 * settler, which the colonization missions take): the request becomes ArmyAvailable with the army's
 * GUID, and the mission takes the army at its next tick.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;

public class AILayer_ArmyRecruitment : AILayer
{
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_ArmyRecruitment_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		IAIDataRepositoryAIHelper aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		List<Army> freeArmies = this.AIEntity.Empire.GetAgency<DepartmentOfDefense>().Armies.Where((Army army) => aiDataRepository.GetAIData<AIData_Army>(army.GUID) != null && aiDataRepository.GetAIData<AIData_Army>(army.GUID).CommanderMission == null && !army.Units.Any((Unit unit) => unit.CheckUnitAbility(UnitAbility.ReadonlyColonize))).ToList();
		IEnumerable<RequestArmyMessage> requests = this.AIEntity.AIPlayer.Blackboard.GetMessages<RequestArmyMessage>(BlackboardLayerID.Empire, (RequestArmyMessage message) => message.State != BlackboardMessage.StateValue.Message_Canceled && message.ExecutionState == RequestUnitListMessage.RequestUnitListState.Pending);
		foreach (RequestArmyMessage request in requests.OrderByDescending((RequestArmyMessage message) => message.RecruiterLevel).Take(freeArmies.Count).ToList())
		{
			request.ArmyGUID = freeArmies[0].GUID;
			request.ExecutionState = RequestUnitListMessage.RequestUnitListState.ArmyAvailable;
			freeArmies.RemoveAt(0);
		}
	}
}
