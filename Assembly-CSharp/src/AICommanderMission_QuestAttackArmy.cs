/*
 * Drives an AI army toward a quest's target army. TryComputeArmyMissionParameter resolves the
 * objective's TargetGUID through the game entity repository and creates an "AttackArmy" army
 * mission for the commander's army. Running advances that mission and maps its outcome onto this
 * commander mission's Completion. The repository service is fetched in Initialize and cleared in
 * Release, so both methods need Initialize to have run first. If the target entity has left the
 * repository, that counts as success, and this is checked before the army mission's own result is
 * inspected.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;                                                                                    // Line: 1
using Cyrotor.Unity.Game;                                                                                         // Line: 2
using Cyrotor.Unity.Session;                                                                                      // Line: 3

public class AICommanderMission_QuestAttackArmy : AICommanderMissionQuest                                           // Line: 5
{                                                                                                                   // Line: 6
	/// <summary>
	/// Looked up once per Initialize from the current game's service provider; used both to resolve
	/// the target entity and to check whether it still exists.
	/// </summary>
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public AICommanderMission_QuestAttackArmy()                                                                 // Line: 8
	{                                                                                                           // Line: 9
	}                                                                                                           // Line: 10

	public override void Initialize(AICommander commander)                                                      // Line: 12
	{                                                                                                           // Line: 13
		// The base call sets State to NeedTick and resets the objective to
		// QuestArmyObjective.Invalid before the repository is fetched.
		base.Initialize(commander);                                                                         // Line: 14
		IGameService service = Services.GetService<IGameService>();                                         // Line: 15
		// If no game service or current game is available, or the game's Services is not an
		// IServiceProvider, this line throws NullReferenceException.
		this.gameEntityRepositoryService = (service.Game.Services as IServiceProvider).GetService<IGameEntityRepositoryService>();// Line: 16
	}                                                                                                           // Line: 17

	public override void Release()                                                                              // Line: 19
	{                                                                                                           // Line: 20
		base.Release();                                                                                     // Line: 21
		// With the reference dropped, Running or TryComputeArmyMissionParameter would throw until
		// Initialize runs again.
		this.gameEntityRepositoryService = null;                                                            // Line: 22
	}                                                                                                           // Line: 23

	protected override bool TryComputeArmyMissionParameter()                                                    // Line: 25
	{                                                                                                           // Line: 26
		// Cleared on every attempt, including ones that return false below.
		base.ArmyMissionParameters.Clear();                                                                 // Line: 27
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);             // Line: 28
		// Without an AI record for the army GUID, or with its Army gone, no mission is created and
		// Initializing falls back to State Optional.
		if (aIData == null || aIData.Army == null)                                                          // Line: 29
		{                                                                                                   // Line: 30
			return false;                                                                               // Line: 31
		}                                                                                                   // Line: 32
		List<object> genericList = new List<object>();                                                      // Line: 33
		IGameEntity target;                                                                                 // Line: 34
		// The target must still be in the repository; if TryGetValue misses, false is returned and
		// no army mission is created.
		if (!this.gameEntityRepositoryService.TryGetValue(this.objective.TargetGUID, out target))           // Line: 35
		{                                                                                                   // Line: 36
			return false;                                                                               // Line: 37
		}                                                                                                   // Line: 38
		// The as cast yields null when the entity with this GUID is not an Army, so the list then
		// holds a single null element rather than failing here.
		genericList.Add(target as Army);                                                                    // Line: 39
		// The army mission kind is chosen by the literal name "AttackArmy"; the list is its
		// parameter list, with the target as its only element.
		if (this.TryCreateArmyMission(this.AIDataArmyGUID, "AttackArmy", genericList))                      // Line: 40
		{                                                                                                   // Line: 41
			return true;                                                                                // Line: 42
		}                                                                                                   // Line: 43
		return false;                                                                                       // Line: 44
	}                                                                                                           // Line: 45

	protected override void Running()                                                                           // Line: 47
	{                                                                                                           // Line: 48
		// Checks run in a fixed order, and the first match decides: missing data or mission gives
		// Interrupted, a missing army gives Fail, a vanished target gives Success, and only then
		// is the army mission's own completion read.
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);             // Line: 49
		if (aIData == null || aIData.ArmyMission == null)                                                   // Line: 50
		{                                                                                                   // Line: 51
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;              // Line: 52
			return;                                                                                     // Line: 53
		}                                                                                                   // Line: 54
		if (aIData.Army == null)                                                                            // Line: 55
		{                                                                                                   // Line: 56
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;                     // Line: 57
			return;                                                                                     // Line: 58
		}                                                                                                   // Line: 59
		// Contains is enough here because only existence matters: once the target GUID is no
		// longer in the repository, the quest goal is treated as met.
		if (!this.gameEntityRepositoryService.Contains(this.objective.TargetGUID))                          // Line: 60
		{                                                                                                   // Line: 61
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Success;                  // Line: 62
			return;                                                                                     // Line: 63
		}                                                                                                   // Line: 64
		// Completion values other than Running, Success and Fail fall to the default branch and
		// leave this mission unchanged for this call.
		switch (aIData.ArmyMission.Completion)                                                              // Line: 65
		{                                                                                                   // Line: 66
		case AIArmyMission.AIArmyMissionCompletion.Running:                                                 // Line: 67
			// The army mission advances one step per call of Running while it reports Running.
			aIData.ArmyMission.Tick();                                                                  // Line: 68
			break;                                                                                      // Line: 69
		case AIArmyMission.AIArmyMissionCompletion.Success:                                                 // Line: 70
			// A successful army mission while the target is still present (checked above) does not
			// end the quest: the army mission is reset and Completion goes back to Initializing.
			aIData.ArmyMission.Reset();                                                                 // Line: 79
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;             // Line: 80
			break;                                                                                      // Line: 81
		case AIArmyMission.AIArmyMissionCompletion.Fail:                                                    // Line: 82
		{                                                                                                   // Line: 83
			AIArmyMission.AIArmyMissionErrorCode errorCode = aIData.ArmyMission.ErrorCode;              // Line: 85
			// Three movement-related failures, DestinationNotReached, NoMovementPoint and
			// NoSavingPosition, go to the else branch; every other error code is decided inside
			// this block.
			if (errorCode != AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached && errorCode != AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint && errorCode != AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)// Line: 90
			{                                                                                           // Line: 95
				if (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoTargetSelected)             // Line: 95
				{                                                                                   // Line: 97
					// NoTargetSelected counts as success for the quest mission.
					base.Completion = AICommanderMission.AICommanderMissionCompletion.Success;  // Line: 98
				}                                                                                   // Line: 104
				else                                                                                // Line: 105
				{                                                                                   // Line: 106
					if (errorCode == AIArmyMission.AIArmyMissionErrorCode.TargetLocked)         // Line: 106
					{                                                                           // Line: 108
						// TargetLocked keeps this mission Running and resets the army mission so
						// it can try again on a later call.
						base.Completion = AICommanderMission.AICommanderMissionCompletion.Running;// Line: 109
						aIData.ArmyMission.Reset();                                         // Line: 110
					}                                                                           // Line: 116
					else
					{
						// Any remaining error code ends the mission as failed.
						base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail; // Line: 117
					}
				}                                                                                   // Line: 118
			}                                                                                           // Line: 95
			else                                                                                        // Line: 90
			{                                                                                           // Line: 92
				// For the movement failures State becomes NoTick and the army mission is reset;
				// Completion is not changed here.
				base.State = TickableState.NoTick;                                                  // Line: 93
				aIData.ArmyMission.Reset();                                                         // Line: 94
			}                                                                                           // Line: 100
			break;                                                                                      // Line: 120
		}                                                                                                   // Line: 86
		default:                                                                                            // Line: 65
			break;                                                                                      // Line: 122
		}                                                                                                   // Line: 123
	}                                                                                                           // Line: 123
}                                                                                                                   // Line: 124
