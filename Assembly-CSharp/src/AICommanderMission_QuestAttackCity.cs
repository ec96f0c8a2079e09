/*
 * Sends an AI army to attack a quest's target city and tracks the outcome.
 * TryComputeArmyMissionParameter looks up the objective's TargetGUID in the game entity repository
 * stored during Initialize and asks for an "AttackCity" army mission. Running advances that army
 * mission and turns its completion and error code into this mission's Completion or State. The
 * target's removal from the repository is checked before the army mission's result and counts as
 * success.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;                                                                                    // Line: 1
using Cyrotor.Unity.Game;                                                                                         // Line: 2
using Cyrotor.Unity.Session;                                                                                      // Line: 3

public class AICommanderMission_QuestAttackCity : AICommanderMissionQuest                                           // Line: 5
{                                                                                                                   // Line: 6
	/// <summary>
	/// Game entity repository of the running game; set by Initialize and read by both
	/// TryComputeArmyMissionParameter and Running.
	/// </summary>
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public AICommanderMission_QuestAttackCity()                                                                 // Line: 8
	{                                                                                                           // Line: 9
	}                                                                                                           // Line: 10

	public override void Initialize(AICommander commander)                                                      // Line: 12
	{                                                                                                           // Line: 13
		// Runs the quest base setup first, which sets State to NeedTick and the objective to the
		// shared Invalid instance until SetParameters supplies a real one.
		base.Initialize(commander);                                                                         // Line: 14
		IGameService service = Services.GetService<IGameService>();                                         // Line: 15
		// Throws NullReferenceException if no game service or no current game is available at this
		// point.
		this.gameEntityRepositoryService = (service.Game.Services as IServiceProvider).GetService<IGameEntityRepositoryService>();// Line: 16
	}                                                                                                           // Line: 17

	protected override bool TryComputeArmyMissionParameter()                                                    // Line: 19
	{                                                                                                           // Line: 20
		// Emptied on every attempt, whether or not a mission is created afterwards.
		base.ArmyMissionParameters.Clear();                                                                 // Line: 21
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);             // Line: 22
		// No army to command, or no AI record for it: return false so Initializing leaves the
		// mission with State Optional.
		if (aIData == null || aIData.Army == null)                                                          // Line: 23
		{                                                                                                   // Line: 24
			return false;                                                                               // Line: 25
		}                                                                                                   // Line: 26
		List<object> genericList = new List<object>();                                                      // Line: 27
		IGameEntity target;                                                                                 // Line: 28
		// Looks up the target by the GUID from the objective passed to SetParameters; a miss
		// returns false before any mission is made.
		if (!this.gameEntityRepositoryService.TryGetValue(this.objective.TargetGUID, out target))           // Line: 29
		{                                                                                                   // Line: 30
			return false;                                                                               // Line: 31
		}                                                                                                   // Line: 32
		// If the entity found is not a City, the as cast gives null, and that null is what the
		// army mission receives as its target.
		genericList.Add(target as City);                                                                    // Line: 33
		// True only when the army mission named "AttackCity" is created for this army with the
		// target list as its parameters.
		if (this.TryCreateArmyMission(this.AIDataArmyGUID, "AttackCity", genericList))                      // Line: 34
		{                                                                                                   // Line: 35
			return true;                                                                                // Line: 36
		}                                                                                                   // Line: 37
		return false;                                                                                       // Line: 38
	}                                                                                                           // Line: 39

	protected override void Running()                                                                           // Line: 41
	{                                                                                                           // Line: 42
		// Each call re-reads the army's AI record; the guards run in order, and the first that
		// matches sets Completion and returns.
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);             // Line: 43
		if (aIData == null || aIData.ArmyMission == null)                                                   // Line: 44
		{                                                                                                   // Line: 45
			// With no AI record or no army mission there is nothing to follow, so the mission is
			// Interrupted rather than failed.
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;              // Line: 46
			return;                                                                                     // Line: 47
		}                                                                                                   // Line: 48
		if (aIData.Army == null)                                                                            // Line: 49
		{                                                                                                   // Line: 50
			// The record exists but its army does not: the quest mission fails.
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;                     // Line: 51
			return;                                                                                     // Line: 52
		}                                                                                                   // Line: 53
		// Success here depends only on the target GUID no longer being in the repository,
		// regardless of what the army mission reports.
		if (!this.gameEntityRepositoryService.Contains(this.objective.TargetGUID))                          // Line: 54
		{                                                                                                   // Line: 55
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Success;                  // Line: 56
			return;                                                                                     // Line: 57
		}                                                                                                   // Line: 58
		// Only Running, Success and Fail are handled; the default case does nothing.
		switch (aIData.ArmyMission.Completion)                                                              // Line: 59
		{                                                                                                   // Line: 60
		case AIArmyMission.AIArmyMissionCompletion.Running:                                                 // Line: 61
			// One tick of the army mission per call while it is still running.
			aIData.ArmyMission.Tick();                                                                  // Line: 62
			break;                                                                                      // Line: 63
		case AIArmyMission.AIArmyMissionCompletion.Success:                                                 // Line: 64
			// The attack finished but the city is still in the repository (the check above
			// passed), so the army mission is reset and Completion returns to Initializing for
			// another round.
			aIData.ArmyMission.Reset();                                                                 // Line: 73
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;             // Line: 74
			break;                                                                                      // Line: 75
		case AIArmyMission.AIArmyMissionCompletion.Fail:                                                    // Line: 76
		{                                                                                                   // Line: 77
			AIArmyMission.AIArmyMissionErrorCode errorCode = aIData.ArmyMission.ErrorCode;              // Line: 79
			// Three movement errors are handled as a pause in the else branch; anything else is
			// classified inside this branch.
			if (errorCode != AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached && errorCode != AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint && errorCode != AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)// Line: 84
			{                                                                                           // Line: 89
				if (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoTargetSelected)             // Line: 89
				{                                                                                   // Line: 91
					// No target selected is treated as if the goal were reached.
					base.Completion = AICommanderMission.AICommanderMissionCompletion.Success;  // Line: 92
				}                                                                                   // Line: 98
				else                                                                                // Line: 99
				{                                                                                   // Line: 100
					if (errorCode == AIArmyMission.AIArmyMissionErrorCode.TargetLocked)         // Line: 100
					{                                                                           // Line: 102
						// A locked target does not end the mission: Completion stays Running and
						// the army mission is reset for another attempt.
						base.Completion = AICommanderMission.AICommanderMissionCompletion.Running;// Line: 103
						aIData.ArmyMission.Reset();                                         // Line: 104
					}                                                                           // Line: 110
					else
					{
						// Every other error code fails the mission.
						base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail; // Line: 111
					}
				}                                                                                   // Line: 112
			}                                                                                           // Line: 89
			else                                                                                        // Line: 84
			{                                                                                           // Line: 86
				// Pause case: ticking is turned off through NoTick and the army mission is reset,
				// while Completion keeps its current value.
				base.State = TickableState.NoTick;                                                  // Line: 87
				aIData.ArmyMission.Reset();                                                         // Line: 88
			}                                                                                           // Line: 94
			break;                                                                                      // Line: 114
		}                                                                                                   // Line: 80
		default:                                                                                            // Line: 59
			break;                                                                                      // Line: 116
		}                                                                                                   // Line: 117
	}                                                                                                           // Line: 117
}                                                                                                                   // Line: 118
