/*
 * Makes one AI army attack a chosen enemy army as a commander mission. SetParameters or ReadXml
 * sets the target. TryGetArmyData then claims the first of the empire's armies whose AI data has
 * no commander mission. TryComputeArmyMissionParameter builds an "AttackArmy" army mission aimed
 * at the target. Running ticks that army mission and turns its outcome into this mission's
 * Completion. The target is saved by GUID and looked up again in the entity repository on load.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections.Generic;

public class AICommanderMission_AttackArmyDefault : AICommanderMission, IXmlSerializable
{
	private IEndTurnService endTurnService;

	public Army TargetArmy { get; set; }

	public AICommanderMission_AttackArmyDefault()
	{
		TargetArmy = null;
	}

	public override void ReadXml(XmlReader reader)
	{
		// Only a valid GUID triggers a lookup; otherwise TargetArmy keeps the null set by the
		// constructor.
		GameEntityGUID targetGuid = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (targetGuid.IsValid)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			gameEntityRepositoryService.TryGetValue(targetGuid, out var value);
			// If the GUID names an entity that is not an Army, the as-cast leaves TargetArmy null,
			// and TryGetArmyData will then fail the mission.
			TargetArmy = (value as Army);
		}
		// This class's attribute is read before the base class reads its own data, the same order
		// WriteXml uses.
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		// With no target, GameEntityGUID.Zero is written, so the attribute is always present for
		// ReadXml.
		writer.WriteAttributeString("TargetGUID", (ulong)((TargetArmy == null) ? GameEntityGUID.Zero : TargetArmy.GUID));
		base.WriteXml(writer);
	}

	public override void Initialize(AICommander commander)
	{
		base.Initialize(commander);
		endTurnService = Services.GetService<IEndTurnService>();
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		// parameters[0] must exist; anything that is not an Army gives a null target.
		TargetArmy = (parameters[0] as Army);
	}

	public override void Release()
	{
		base.Release();
		TargetArmy = null;
		endTurnService = null;
	}

	protected override bool TryGetArmyData()
	{
		// A missing target fails the mission before any army is claimed or reused.
		if (TargetArmy == null)
		{
			Completion = AICommanderMissionCompletion.Fail;
			return false;
		}
		// Once an army is claimed its GUID is kept, so later calls return here without searching
		// again.
		if (AIDataArmyGUID.IsValid)
		{
			return true;
		}
		DepartmentOfDefense agency = base.Commander.Empire.GetAgency<DepartmentOfDefense>();
		// The first army found with no commander mission wins; it is bound to this mission and its
		// GUID stored. If no army is free, false is returned and Completion is left unchanged.
		for (int i = 0; i < agency.Armies.Count; i++)
		{
			if (aiDataRepository.TryGetAIData<AIData_Army>(agency.Armies[i].GUID, out var aiData) && aiData.CommanderMission == null)
			{
				aiData.AssignCommanderMission(this);
				AIDataArmyGUID = aiData.Army.GUID;
				return true;
			}
		}
		return false;
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		// Clearing first keeps entries from an earlier attempt out of the new army mission.
		ArmyMissionParameters.Clear();
		AIData_Army aIData_Army = aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
		if (aIData_Army == null || aIData_Army.Army == null)
		{
			return false;
		}
		Army army = TargetArmy;
		if (TryCreateArmyMission(AIDataArmyGUID, "AttackArmy", new List<object> { army }))
		{
			return true;
		}
		return false;
	}

	protected override void Running()
	{
		AIData_Army aIData_Army = aiDataRepository.GetAIData<AIData_Army>(AIDataArmyGUID);
		// Lost AI data or army mission counts as an interruption, while a vanished army (checked
		// next) is a failure.
		if (aIData_Army == null || aIData_Army.ArmyMission == null)
		{
			Completion = AICommanderMissionCompletion.Interrupted;
			return;
		}
		if (aIData_Army.Army == null)
		{
			Completion = AICommanderMissionCompletion.Fail;
			return;
		}
		switch (aIData_Army.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aIData_Army.ArmyMission.Tick();
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
		{
			AIArmyMission.AIArmyMissionErrorCode errorCode = aIData_Army.ArmyMission.ErrorCode;
			// Movement problems leave Completion as it was: ticking stops and the army mission is
			// reset so it can be tried again later.
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)
			{
				base.State = TickableState.NoTick;
				aIData_Army.ArmyMission.Reset();
				break;
			}
			// NoTargetSelected is taken as success.
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.NoTargetSelected)
			{
				Completion = AICommanderMissionCompletion.Success;
				break;
			}
			// A locked target is a success only if an existing encounter lists both the claimed
			// army and the target as contenders. Otherwise the mission keeps running with a fresh
			// army mission.
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.TargetLocked)
			{
				IGameService gameService = Services.GetService<IGameService>();
				IEncounterRepositoryService encounterRepositoryService = gameService.Game.Services.GetService<IEncounterRepositoryService>();
				bool attackHappened = false;
				foreach (Encounter encounter in encounterRepositoryService)
				{
					if (encounter.Contenders.Find((Contender match) => match.Garrison.GUID == AIDataArmyGUID) != null && encounter.Contenders.Find((Contender match) => match.Garrison.GUID == TargetArmy.GUID) != null)
					{
						attackHappened = true;
						break;
					}
				}
				if (attackHappened)
				{
					Completion = AICommanderMissionCompletion.Success;
					break;
				}
				Completion = AICommanderMissionCompletion.Running;
				aIData_Army.ResetArmyMission();
				break;
			}
			// Any other error code fails the whole commander mission.
			Completion = AICommanderMissionCompletion.Fail;
			break;
		}
		case AIArmyMission.AIArmyMissionCompletion.Success:
			// A finished attack resets to Initializing, so a new "AttackArmy" mission is computed
			// rather than ending the commander mission.
			aIData_Army.ArmyMission.Reset();
			Completion = AICommanderMissionCompletion.Initializing;
			break;
		}
	}
}
