/*
 * Keeps an AI army patrolling a quest region. SetParameters takes the region that contains the
 * objective's TargetPosition. TryComputeArmyMissionParameter picks the tile of that region
 * farthest from the army and creates a "LesserFactionPatrolAt" army mission to it. Running ticks
 * that mission and, after each successful patrol leg, resets it and sets Completion back to
 * Initializing; Initializing then computes a new destination from wherever the army stands. The
 * region is saved to XML as its index in the world's region list, with -1 for none.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;                                       // Line: 1
using Cyrotor.Unity.Game;                                            // Line: 2
using Cyrotor.Unity.Session;                                         // Line: 3
using Cyrotor.Xml;                                                   // Line: 4
using Cyrotor.Xml.Serialization;

public class AICommanderMission_QuestDefense : AICommanderMissionQuest, IXmlSerializable // Line: 6
{                                                                      // Line: 7
	/// <summary>
	/// Region the army patrols; null means none, which makes TryComputeArmyMissionParameter fail
	/// the mission.
	/// </summary>
	public Region RegionTarget                                     // Line: 9
	{                                                              // Line: 10
		get;                                                   // Line: 11
		set;                                                   // Line: 12
	}                                                              // Line: 13

	public AICommanderMission_QuestDefense()                       // Line: 15
	{                                                              // Line: 16
	}                                                              // Line: 17

	public override void Initialize(AICommander commander)         // Line: 19
	{                                                              // Line: 20
		base.Initialize(commander);                            // Line: 21
		base.State = TickableState.NeedTick;                   // Line: 22
		// The base call already sets NeedTick; the region is cleared until SetParameters or
		// ReadXml supplies one.
		this.RegionTarget = null;                              // Line: 23
	}                                                              // Line: 24

	public override void Release()                                 // Line: 26
	{                                                              // Line: 27
		base.Release();                                        // Line: 28
		this.RegionTarget = null;                              // Line: 29
	}                                                              // Line: 30

	public override void ReadXml(XmlReader reader)                 // Line: 32
	{                                                              // Line: 33
		// The attribute of the current element is read before base.ReadXml is called; -1 stands
		// for no region, matching what WriteXml writes for null.
		int attribute = reader.GetAttribute<int>("RegionTargetIndex");// Line: 34
		this.RegionTarget = null;                              // Line: 35
		// Requires a loaded game whose World has a region at this index in Regions.
		if (attribute > -1)                                    // Line: 36
		{                                                      // Line: 37
			IGameService service = Services.GetService<IGameService>();// Line: 39
			Game game = service.Game as Game;              // Line: 40
			World world = game.World;                      // Line: 41
			this.RegionTarget = world.Regions[attribute];  // Line: 42
		}                                                      // Line: 43
		base.ReadXml(reader);                                  // Line: 44
	}                                                              // Line: 45

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)// Line: 47
	{                                                              // Line: 48
		// The quest base reads the same two parameters; here the objective is read again so that
		// its TargetPosition can be mapped to a region.
		base.SetParameters(missionDefinition, parameters);     // Line: 49
		this.objective = (parameters[0] as QuestArmyObjective);// Line: 50
		IGameService service = Services.GetService<IGameService>();// Line: 52
		IWorldPositionningService worldPositionningService = (service.Game.Services as IServiceProvider).GetService<IWorldPositionningService>();// Line: 53
		// RegionTarget is the region containing TargetPosition; parameters[0] must be a
		// QuestArmyObjective, since a null objective makes this line throw.
		this.RegionTarget = worldPositionningService.GetRegion(this.objective.TargetPosition);// Line: 54
		base.SetArmy(parameters[1] as Army);                   // Line: 55
	}                                                              // Line: 56

	public override void WriteXml(XmlWriter writer)                // Line: 58
	{                                                              // Line: 59
		// Written before base.WriteXml because XmlWriter attributes must precede the element's
		// content; a null region is stored as -1, which ReadXml turns back into null.
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);// Line: 60
		base.WriteXml(writer);                                 // Line: 61
	}                                                              // Line: 62

	protected override void Initializing()                         // Line: 64
	{                                                              // Line: 65
		// Same flow as the quest base: an invalid army GUID fails the mission, a successful
		// parameter computation starts Running with NeedTick, and any other outcome drops State to
		// Optional.
		if (this.AIDataArmyGUID.IsValid)
		{
			if (this.TryComputeArmyMissionParameter())     // Line: 70
			{                                              // Line: 71
				base.Completion = AICommanderMission.AICommanderMissionCompletion.Running;// Line: 72
				base.State = TickableState.NeedTick;   // Line: 73
				return;
			}                                              // Line: 80
		}
		else
		{                                                      // Line: 67
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;// Line: 68
		}                                                      // Line: 69
		// After a failed computation Completion may already be Fail, set by
		// TryComputeArmyMissionParameter when no region is known.
		base.State = TickableState.Optional;                   // Line: 83
	}                                                              // Line: 85

	protected override bool TryComputeArmyMissionParameter()       // Line: 87
	{                                                              // Line: 88
		// A missing region is fatal for this mission, unlike the other false returns below, which
		// leave Completion unchanged.
		if (this.RegionTarget == null)                         // Line: 89
		{                                                      // Line: 90
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;// Line: 91
			return false;                                  // Line: 92
		}                                                      // Line: 93
		base.ArmyMissionParameters.Clear();                    // Line: 94
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)        // Line: 95
		{                                                      // Line: 96
			return false;                                  // Line: 97
		}                                                      // Line: 98
		// The record and its Army are used without null checks, so a GUID with no AI record or no
		// army throws NullReferenceException here.
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);// Line: 99
		WorldPosition worldPosition = aIData.Army.WorldPosition;// Line: 100
		WorldPosition worldPosition2;                          // Line: 101
		// The destination is the region tile farthest from where the army stands now; if none is
		// found, no mission is created.
		if (this.TryGetNextPatrolingPositionInRegion(worldPosition, out worldPosition2))// Line: 102
		{                                                      // Line: 103
			List<object> genericList = new List<object>(); // Line: 104
			genericList.Add(worldPosition2);               // Line: 105
			// The patrol is an army mission named "LesserFactionPatrolAt" whose single parameter
			// is the chosen WorldPosition.
			if (this.TryCreateArmyMission(this.AIDataArmyGUID, "LesserFactionPatrolAt", genericList))// Line: 106
			{                                              // Line: 107
				return true;                           // Line: 108
			}                                              // Line: 109
		}                                                      // Line: 110
		return false;                                          // Line: 111
	}                                                              // Line: 112

	protected override void Running()                              // Line: 114
	{                                                              // Line: 115
		// Guards: a Zero GUID interrupts the mission, and a record without an army mission sends
		// it back to Initializing to build one.
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)        // Line: 116
		{                                                      // Line: 117
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;// Line: 118
			return;                                        // Line: 119
		}                                                      // Line: 120
		AIData_Army aIData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);// Line: 121
		// The record itself is dereferenced without a null check; only its army mission is tested.
		if (aIData.ArmyMission == null)                        // Line: 122
		{                                                      // Line: 123
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;// Line: 124
			return;                                        // Line: 125
		}                                                      // Line: 126
		switch (aIData.ArmyMission.Completion)                 // Line: 127
		{                                                      // Line: 128
		case AIArmyMission.AIArmyMissionCompletion.Running:    // Line: 129
			aIData.ArmyMission.Tick();                     // Line: 130
			break;                                         // Line: 131
		case AIArmyMission.AIArmyMissionCompletion.Success:    // Line: 132
			// Each completed patrol leg leads back to Initializing with the army mission reset
			// through the record, so the next destination is measured from the army's position at
			// that time; no code in this class sets Success.
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;// Line: 139
			aIData.ResetArmyMission();                     // Line: 140
			break;                                         // Line: 141
		case AIArmyMission.AIArmyMissionCompletion.Fail:       // Line: 142
		{                                                      // Line: 143
			AIArmyMission.AIArmyMissionErrorCode errorCode = aIData.ArmyMission.ErrorCode;// Line: 145
			// Movement failures pause the mission through NoTick and a reset of the army mission;
			// any other error code fails it outright, with no special handling for
			// NoTargetSelected or TargetLocked.
			if (errorCode != AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached && errorCode != AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint && errorCode != AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)// Line: 150
			{                                              // Line: 155
				base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;// Line: 156
			}                                              // Line: 160
			else                                           // Line: 161
			{                                              // Line: 162
				// Completion is untouched here, so the mission keeps whatever completion state it
				// had.
				base.State = TickableState.NoTick;     // Line: 163
				aIData.ResetArmyMission();             // Line: 164
			}                                              // Line: 165
			break;                                         // Line: 166
		}                                                      // Line: 146
		default:                                               // Line: 128
			break;                                         // Line: 168
		}                                                      // Line: 169
	}                                                              // Line: 170

	private bool TryGetNextPatrolingPositionInRegion(WorldPosition initialPosition, out WorldPosition toReach)// Line: 172
	{                                                              // Line: 173
		// Position evaluation comes from the AI scheduler's services rather than the game's
		// service provider.
		IWorldPositionEvaluationAIHelper evaluationHelper = AIScheduler.Services.GetService<IWorldPositionEvaluationAIHelper>();// Line: 177
		Region regionTarget = this.RegionTarget;       // Line: 180
		WorldPosition worldPosition = WorldPosition.Invalid;// Line: 181
		// RegionTarget must be non-null here; TryComputeArmyMissionParameter checks it before
		// calling.
		evaluationHelper.ComputeFarestPositionInList(regionTarget.WorldPositions, initialPosition, out worldPosition);// Line: 182
		toReach = worldPosition;                               // Line: 183
		// False means the helper produced WorldPosition.Invalid.
		return toReach != WorldPosition.Invalid;               // Line: 184
	}                                                              // Line: 185
}                                                                      // Line: 186
