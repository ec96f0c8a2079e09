/*
 * The AI empire's answer to the contracts that other empires propose to it: on its ExecuteNeeds pass each
 * contract proposed to the empire is signed when the relation score with the proposer (what the diplomacy
 * AMAS's DiplomaticRelationScore agent reads) is not below zero, else refused, through the empire's AI player
 * controller.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Signs or refuses each diplomatic contract proposed to the AI empire, by the relation score with its proposer.
/// </summary>
public class AILayer_DiplomaticContractAnswer : AILayer
{
	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	private IDiplomaticContractRepositoryService diplomaticContractRepositoryService;

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.departmentOfForeignAffairs = this.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		this.diplomaticContractRepositoryService = game.Services.GetService<IDiplomaticContractRepositoryService>();
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_DiplomaticContractAnswer_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
	}

	public override void Release()
	{
		base.Release();
		this.departmentOfForeignAffairs = null;
		this.diplomaticContractRepositoryService = null;
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		foreach (DiplomaticContract contract in this.diplomaticContractRepositoryService.FindAll(contract => contract.State == DiplomaticContractState.Proposed && contract.EmpireWhichReceives == this.AIEntity.Empire))
		{
			float score = this.departmentOfForeignAffairs.GetDiplomaticRelation(contract.EmpireWhichProposes).Score;
			this.AIEntity.Empire.PlayerControllers.AI.PostOrder(new OrderChangeDiplomaticContractState(contract, score >= 0f ? DiplomaticContractState.Signed : DiplomaticContractState.Refused));
		}
	}
}
