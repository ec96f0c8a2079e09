/*
 * One task of a commander, carried out by one army. The commander creates it from an
 * AICommanderMissionDefinition (Initialize, then SetParameters); from then on it is ticked through
 * the tickable repository and moves through its Completion: Initializing computes the army mission
 * (the behaviour tree the army runs), Pending waits for an army, Running follows the army mission,
 * and Success, Fail and Interrupted end it, after which the commander drops it. An army that
 * disappears while the mission runs is handled by ArmyLost. Missions are saved with their
 * commander, under their class name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Base of the commander missions: one army, one task, ticked until it succeeds, fails or is
/// interrupted.
/// </summary>
public abstract class AICommanderMission : ITickable, IXmlSerializable
{
	protected IAIDataRepositoryAIHelper aiDataRepository;

	private ITickableRepositoryAIHelper tickableRepository;

	protected AICommanderMission()
	{
		this.ArmyMissionParameters = new List<object>();
		this.AIDataArmyGUID = GameEntityGUID.Zero;
	}

	public AICommander Commander { get; private set; }

	public AICommanderMissionDefinition MissionDefinition { get; private set; }

	public AICommanderMission.AICommanderMissionCompletion Completion { get; set; }

	public TickableState State { get; set; }

	public GameEntityGUID AIDataArmyGUID { get; set; }

	public List<object> ArmyMissionParameters { get; private set; }

	/// <summary>
	/// Binds the mission to its commander and registers it to be ticked.
	/// </summary>
	public virtual void Initialize(AICommander commander)
	{
		this.Commander = commander;
		this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
		this.tickableRepository = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
		this.State = TickableState.NeedTick;
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Register(this);
		}
	}

	public virtual void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		this.MissionDefinition = missionDefinition;
	}

	/// <summary>
	/// Runs after a saved game is read, once the game entities exist again.
	/// </summary>
	public virtual void Load()
	{
		AIData_Army aiData;
		if (this.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiData))
		{
			aiData.AssignCommanderMission(this);
		}
		if (this.Completion == AICommanderMission.AICommanderMissionCompletion.Running && !this.TryGetArmyData())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
		}
		this.State = TickableState.NeedTick;
	}

	public virtual void Release()
	{
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
		}
		this.FreeArmy();
		this.ArmyMissionParameters.Clear();
		this.AIDataArmyGUID = GameEntityGUID.Zero;
		this.tickableRepository = null;
		this.aiDataRepository = null;
		this.Commander = null;
		this.State = TickableState.NoTick;
	}

	/// <summary>
	/// Runs the step of the current completion.
	/// </summary>
	public void Tick()
	{
		switch (this.Completion)
		{
		case AICommanderMission.AICommanderMissionCompletion.Initializing:
			this.Initializing();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Pending:
			this.Pending();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Running:
			if (this.TryGetArmyData())
			{
				this.Running();
			}
			else
			{
				this.ArmyLost();
			}
			break;
		case AICommanderMission.AICommanderMissionCompletion.Success:
			this.Success();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Fail:
			this.Fail();
			break;
		case AICommanderMission.AICommanderMissionCompletion.Interrupted:
			this.Interrupted();
			break;
		}
	}

	/// <summary>
	/// Another commander takes the mission's army: the mission stops its army mission at its next tick.
	/// </summary>
	public void Interrupt()
	{
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Interrupted;
		this.State = TickableState.NeedTick;
	}

	public void SetArmy(Army army)
	{
		this.SetArmy((army == null) ? GameEntityGUID.Zero : army.GUID);
	}

	/// <summary>
	/// Takes the army for this mission (the army of the mission before is freed).
	/// </summary>
	public void SetArmy(GameEntityGUID armyGuid)
	{
		this.FreeArmy();
		this.AIDataArmyGUID = armyGuid;
		AIData_Army aiData;
		if (armyGuid.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(armyGuid, out aiData))
		{
			aiData.AssignCommanderMission(this);
		}
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.Completion = (AICommanderMission.AICommanderMissionCompletion)reader.GetAttribute<int>("Completion");
		this.AIDataArmyGUID = (GameEntityGUID)reader.GetAttribute<ulong>("AIDataArmyGUID");
		string definitionName = reader.GetAttribute("MissionDefinition");
		IDatabase<AICommanderMissionDefinition> database = Databases.GetDatabase<AICommanderMissionDefinition>(false);
		AICommanderMissionDefinition definition;
		if (database != null && !string.IsNullOrEmpty(definitionName) && database.TryGetValue(definitionName, out definition))
		{
			this.MissionDefinition = definition;
		}
		reader.ReadStartElement();
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("Type", base.GetType().Name);
		writer.WriteAttributeString("MissionDefinition", (this.MissionDefinition == null) ? string.Empty : this.MissionDefinition.Name.ToString());
		writer.WriteAttributeString<int>("Completion", (int)this.Completion);
		writer.WriteAttributeString<ulong>("AIDataArmyGUID", (ulong)this.AIDataArmyGUID);
	}

	/// <summary>
	/// Without an army the mission waits for one; with one it computes the army mission and runs.
	/// </summary>
	protected virtual void Initializing()
	{
		if (!this.TryGetArmyData())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Pending;
			this.State = TickableState.Optional;
			return;
		}
		if (this.TryComputeArmyMissionParameter())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Running;
			this.State = TickableState.NeedTick;
			return;
		}
		this.State = TickableState.Optional;
	}

	protected virtual void Pending()
	{
		if (this.TryGetArmyData())
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			this.State = TickableState.NeedTick;
			return;
		}
		this.State = TickableState.Optional;
	}

	/// <summary>
	/// Follows the army mission: ticks it and, once it ended, ends with its outcome (in the same tick, as the army may be
	/// gone after it, e.g. a settler's once its city is founded).
	/// </summary>
	protected virtual void Running()
	{
		AIData_Army aiData = this.aiDataRepository.GetAIData<AIData_Army>(this.AIDataArmyGUID);
		if (aiData.ArmyMission == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			return;
		}
		aiData.ArmyMission.Tick();
		switch (aiData.ArmyMission.Completion)
		{
		case AIArmyMission.AIArmyMissionCompletion.Success:
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Success;
			break;
		case AIArmyMission.AIArmyMissionCompletion.Fail:
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			break;
		}
	}

	protected virtual void Success()
	{
		this.StopArmyMission();
	}

	protected virtual void Fail()
	{
		this.StopArmyMission();
	}

	protected virtual void Interrupted()
	{
		this.StopArmyMission();
	}

	/// <summary>
	/// The army is gone (destroyed or merged): the mission fails.
	/// </summary>
	protected virtual void ArmyLost()
	{
		this.AIDataArmyGUID = GameEntityGUID.Zero;
		this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
	}

	/// <summary>
	/// True when the mission's army has AI data and still exists.
	/// </summary>
	protected virtual bool TryGetArmyData()
	{
		AIData_Army aiData;
		return this.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiData) && aiData.Army != null;
	}

	/// <summary>
	/// Chooses the army mission and its parameters; each mission says which one it runs, so a
	/// mission that does not creates none.
	/// </summary>
	protected virtual bool TryComputeArmyMissionParameter()
	{
		return false;
	}

	/// <summary>
	/// Gives the army the named AIArmyMissionDefinition with the parameters; false when the
	/// definition or the army is missing.
	/// </summary>
	protected bool TryCreateArmyMission(GameEntityGUID armyGuid, string armyMissionName, List<object> parameters)
	{
		IDatabase<AIArmyMissionDefinition> database = Databases.GetDatabase<AIArmyMissionDefinition>(false);
		AIArmyMissionDefinition definition;
		if (database == null || !database.TryGetValue(armyMissionName, out definition))
		{
			return false;
		}
		AIData_Army aiData;
		if (!this.aiDataRepository.TryGetAIData<AIData_Army>(armyGuid, out aiData) || aiData.Army == null)
		{
			return false;
		}
		this.ArmyMissionParameters.Clear();
		this.ArmyMissionParameters.AddRange(parameters);
		aiData.ArmyMission = new AIArmyMission(definition, aiData.Army, this.Commander, parameters);
		return true;
	}

	private void StopArmyMission()
	{
		AIData_Army aiData;
		if (this.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiData) && aiData.CommanderMission == this)
		{
			aiData.UnassignArmyMission();
		}
		this.State = TickableState.NoTick;
	}

	/// <summary>
	/// Gives back the army that this mission holds.
	/// </summary>
	private void FreeArmy()
	{
		AIData_Army aiData;
		if (this.aiDataRepository != null && this.AIDataArmyGUID.IsValid && this.aiDataRepository.TryGetAIData<AIData_Army>(this.AIDataArmyGUID, out aiData) && aiData.CommanderMission == this)
		{
			aiData.UnassignCommanderMisison();
		}
	}

	public enum AICommanderMissionCompletion
	{
		Initializing,
		Pending,
		Running,
		Success,
		Fail,
		Interrupted
	}
}
