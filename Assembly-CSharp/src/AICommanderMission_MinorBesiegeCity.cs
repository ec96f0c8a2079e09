/*
 * Drives one army to besiege a single city for an AI commander. TargetCity comes from
 * SetParameters or is restored from save data. TryGetArmyData then binds the nearest army that has
 * no commander mission, and TryComputeArmyMissionParameter gives that army a "BesiegeCity" army
 * mission aimed at the city. Running ticks that army mission and maps its outcome back onto this
 * mission's Completion and State.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;


public class AICommanderMission_MinorBesiegeCity : AICommanderMission, IXmlSerializable
{
	public AICommanderMission_MinorBesiegeCity()
	{
		this.TargetCity = null;
	}

	public City TargetCity { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		// Only a GUID that passes IsValid is looked up in the entity repository; if it names
		// something other than a City, the as-cast leaves TargetCity null.
		GameEntityGUID targetGuid  = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");
		if (targetGuid.IsValid)
		{
			IGameService gameService  =  Services.GetService<IGameService>();
			IGameEntity gameEntity;
			gameService.Game.Services.GetService<IGameEntityRepositoryService>().TryGetValue(targetGuid, out gameEntity);
			this.TargetCity = gameEntity as City;
		}
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("TargetGUID", (ulong)(this.TargetCity == null ? GameEntityGUID.Zero : this.TargetCity.GUID));
		base.WriteXml(writer);
	}

	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		// parameters must hold at least one element; anything other than a City leaves TargetCity
		// null, which makes TryGetArmyData fail the mission.
		this.TargetCity = (parameters[0] as City);
	}

	public override void Release()
	{
		base.Release();
		this.TargetCity = null;
	}

	protected override bool TryGetArmyData()
	{
		if (this.TargetCity == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		// An army already bound to this mission is kept, and the search below runs only when none
		// is bound.
		if (this.AIDataArmyGUID.IsValid)
		{
			return true;
		}
		IGameService gameService  =  Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService  =  gameService.Game.Services.GetService<IWorldPositionningService>();
		DepartmentOfDefense agency  =  this.Commander.Empire.GetAgency<DepartmentOfDefense>();
		float shortestDistance  =  float.MaxValue;
		GameEntityGUID nearestArmyGuid  =  GameEntityGUID.Zero;
		AIData_Army nearestArmy = null;
		// Picks the closest army whose AI data has no commander mission; the strict less-than
		// keeps the first of equal distances, so with free armies at distances 5, 3 and 3 the
		// second one wins.
		for (int i  =  0; i < agency.Armies.Count; i++)
		{
			AIData_Army army;
			if (this.aiDataRepository.TryGetAIData<AIData_Army>(agency.Armies[i].GUID, out army) && army.CommanderMission == null)
			{
				float distance  =  worldPositionningService.GetDistance(agency.Armies[i].WorldPosition, this.TargetCity.WorldPosition);
				if (distance < shortestDistance)
				{
					nearestArmyGuid  =  agency.Armies[i].GUID;
					nearestArmy = army;
					shortestDistance  =  distance;
				}
			}
		}
		// The GUID keeps its starting value when no free army exists, so the mission stays unbound
		// and false is returned.
		if (nearestArmyGuid != GameEntityGUID.Zero)
		{
			nearestArmy.AssignCommanderMission(this);
			this.AIDataArmyGUID  =  nearestArmyGuid;
			return true;
		}
		return false;
	}

	protected override bool TryComputeArmyMissionParameter()
	{
		this.ArmyMissionParameters.Clear();
		AIData_Army aIData  =  this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aIData == null || aIData.Army == null)
		{
			return false;
		}
		List<object> parameters = new List<object>();
		parameters.Add(this.TargetCity);
		if (this.TryCreateArmyMission(this.AIDataArmyGUID, "BesiegeCity", parameters))
		{
			return true;
		}
		return false;
	}

	protected override void Running()
	{
		AIData_Army aIData  =  this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		// Losing the army data or its army mission interrupts this mission instead of failing it.
		if (aIData == null || aIData.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
			return;
		}
		switch (aIData.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Running:
			aIData.ArmyMission.Tick();
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			switch (aIData.ArmyMission.ErrorCode)
			{
			// Movement-related failures are treated as retryable: the army mission is reset and
			// ticking stops, while Completion is left as it was.
			case AIArmyMission.AIArmyMissionErrorCode.DestinationNotReached:
			case AIArmyMission.AIArmyMissionErrorCode.NoMovementPoint:
			case AIArmyMission.AIArmyMissionErrorCode.PathNotFound:
			case AIArmyMission.AIArmyMissionErrorCode.NoSavingPosition:
			case AIArmyMission.AIArmyMissionErrorCode.TargetBesieging:
				this.State  =  TickableState.NoTick;
				aIData.ArmyMission.Reset();
				break;
			default:
				this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
				break;
			}
			break;
		// Success does not complete this mission; it returns to Initializing, whereas the
		// retryable failures above keep Completion unchanged.
		case AIArmyMission.AIArmyMissionCompletion.Success:
			aIData.ArmyMission.Reset();
			this.Completion  =  AICommanderMission.AICommanderMissionCompletion.Initializing;
			this.State  =  TickableState.NoTick;
			break;
		}
	}

	protected override void Pending()
	{
		// A pending mission moves straight to Running without further checks.
		this.Completion  =  AICommanderMission.AICommanderMissionCompletion.Running;
		this.State  =  TickableState.NoTick;
	}

	protected override void ArmyLost()
	{
		base.ArmyLost();
	}
}
