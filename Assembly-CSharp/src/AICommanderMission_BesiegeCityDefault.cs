/*
 * Commander mission that brings one requested army to a city of the enemy and lays siege to it
 * (army mission "BesiegeCity"). Once the siege is laid the mission stays Running and holds the
 * army there, which the offensive-war commander reads to count the siege turns before it
 * authorizes the assault. The target is saved by GUID.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Commander mission that sends one requested army to besiege a city.
/// </summary>
public class AICommanderMission_BesiegeCityDefault : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public City TargetCity { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		GameEntityGUID targetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		this.TargetCity = null;
		if (targetGUID.IsValid)
		{
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity;
			gameEntityRepositoryService.TryGetValue(targetGUID, out gameEntity);
			this.TargetCity = gameEntity as City;
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)((this.TargetCity == null) ? GameEntityGUID.Zero : this.TargetCity.GUID));
		base.WriteXml(writer);
	}

	/// <summary>
	/// parameters[0] is the city to besiege.
	/// </summary>
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.TargetCity = parameters[0] as City;
	}

	public override void Release()
	{
		base.Release();
		this.TargetCity = null;
	}

	protected override ArmyPattern CreateArmyPattern()
	{
		IIntelligenceAIHelper intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		return intelligenceAIHelper.GenerateArmyPattern(intelligenceAIHelper.EvaluateArmyPowerOfCity(base.Commander.Empire, this.TargetCity), 5, (int)base.Commander.Empire.GetPropertyValue(SimulationProperties.ArmyUnitSlot));
	}

	/// <summary>
	/// No siege when the city is gone or another empire already besieges it.
	/// </summary>
	protected override bool TryComputeArmyMissionParameter()
	{
		base.ArmyMissionParameters.Clear();
		if (this.TargetCity == null || (this.TargetCity.BesiegingEmpire != null && this.TargetCity.BesiegingEmpire != base.Commander.Empire))
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		return base.TryCreateArmyMission(base.AIDataArmyGUID, "BesiegeCity", new List<object>
		{
			this.TargetCity
		});
	}

	protected override void Running()
	{
		AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(base.AIDataArmyGUID);
		if (aiData == null || aiData.ArmyMission == null)
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		switch (aiData.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aiData.ArmyMission.Tick();
			break;
		case AIArmyMission.AIArmyMissionCompletion.Success:
			// The siege is laid: the army holds it until the commander changes the mission.
			base.State = TickableState.NoTick;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
		{
			AIArmyMission.AIArmyMissionErrorCode errorCode = aiData.ArmyMission.ErrorCode;
			if (errorCode == AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint || errorCode == AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition)
			{
				base.State = TickableState.NoTick;
				aiData.ArmyMission.Reset();
			}
			else
			{
				base.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			}
			break;
		}
		}
	}
}
