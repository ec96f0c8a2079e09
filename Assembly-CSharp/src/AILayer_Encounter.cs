using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The layer of an AI empire's entity that stands for its part in the encounters (battles): for each of the empire's
/// contenders it gives the answers that a human's battle panels and battlefield give (ready for battle, deployment
/// finished, ready for the next phase and round) through the empire's AI player controller. It registers no needs.
/// </summary>
public class AILayer_Encounter : AILayer
{
	private IEncounterRepositoryService encounterRepositoryService;

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.encounterRepositoryService = Services.GetService<IGameService>().Game.Services.GetService<IEncounterRepositoryService>();
		this.encounterRepositoryService.EncounterRepositoryChange += this.EncounterRepositoryService_EncounterRepositoryChange;
	}

	public override void Release()
	{
		if (this.encounterRepositoryService != null)
		{
			this.encounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepositoryService_EncounterRepositoryChange;
			this.encounterRepositoryService = null;
		}

		base.Release();
	}

	private void Answer(object sender, Func<Encounter, Contender, Order> answer)
	{
		Encounter encounter = (Encounter)sender;
		foreach (Contender contender in encounter.Contenders)
		{
			if (this.AIEntity != null && this.AIEntity.AIPlayer.AIState == AIPlayer.PlayerState.Active && contender.Empire == this.AIEntity.Empire)
			{
				this.AIEntity.Empire.PlayerControllers.AI.PostOrder(answer(encounter, contender));
			}
		}
	}

	private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Encounter encounter;
		if (e.Action == EncounterRepositoryChangeAction.Add && this.encounterRepositoryService.TryGetValue(e.EncounterGUID, out encounter))
		{
			encounter.EncounterStateChange += this.Encounter_EncounterStateChange;
			encounter.TargetingPhaseStart += (s, args) => this.Answer(s, (match, contender) => new OrderReadyForNextPhase(match.GUID, contender.GUID));
			encounter.RoundUpdate += (s, args) => this.Answer(s, (match, contender) => new OrderReadyForNextRound(match.GUID, contender.GUID));
		}
	}

	private void Encounter_EncounterStateChange(object sender, EncounterStateChangeEventArgs e)
	{
		if (e.EncounterState == EncounterState.Deployment)
		{
			this.Answer(sender, (encounter, contender) => new OrderReadyForBattle(encounter.GUID, contender.GUID));
		}
		else if (e.EncounterState == EncounterState.BattleIsPending)
		{
			this.Answer(sender, (encounter, contender) => new OrderSetDeploymentFinished(encounter.GUID, contender.GUID));
		}
	}
}
