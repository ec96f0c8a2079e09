/*
 * A commander of an AI layer (AILayerCommanderController): one objective of the empire (a region to
 * defend, a city to take, an army on a quest...) carried out by missions. The layer initializes,
 * loads and gives it its objective (CreateObjective, which posts its message on the blackboard),
 * refreshes the objective and the missions every AI turn, and drops it once IsMissionFinished. A
 * refresh populates the missions (each commander says which, by the category tags of an
 * AICommanderMissionDefinition row), evaluates them (the ended ones are released and dropped) and
 * promotes the others (they are ticked again this turn). The missions are saved with the commander.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Base of the AI commanders: an objective, its missions and its blackboard message.
/// </summary>
public abstract class AICommander : IXmlSerializable
{
	/// <summary>
	/// The level at which the missions of a commander ask for armies, unless the commander ranks them.
	/// </summary>
	public const int DefaultRecruiterLevel = 10;

	protected ulong messageID;

	protected AICommander(AICommanderMissionDefinition.AICommanderCategory category)
	{
		this.Category = category;
		this.Missions = new List<AICommanderMission>();
	}

	public AICommanderMissionDefinition.AICommanderCategory Category { get; private set; }

	public AIPlayer AIPlayer { get; set; }

	public Empire Empire { get; set; }

	public List<AICommanderMission> Missions { get; private set; }

	public virtual void Initialize()
	{
		this.Missions.Clear();
		this.messageID = 0UL;
	}

	/// <summary>
	/// Runs once the commander and the game are in place (after creation, or after a saved game is read).
	/// </summary>
	public virtual void Load()
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			this.Missions[index].Load();
		}
	}

	public virtual void Release()
	{
		this.CancelMessage();
		for (int index = this.Missions.Count - 1; index >= 0; index--)
		{
			this.CancelMission(this.Missions[index]);
		}
		this.AIPlayer = null;
		this.Empire = null;
	}

	public virtual void CreateObjective()
	{
		this.PostMessage();
	}

	/// <summary>
	/// Posts the commander's message again if it left the blackboard.
	/// </summary>
	public virtual void RefreshObjective()
	{
		if (this.messageID != 0UL && this.AIPlayer.Blackboard.GetMessage(this.messageID) == null)
		{
			this.PostMessage();
		}
	}

	/// <summary>
	/// Withdraws the commander's message; a commander that tells the others what it does posts its own after.
	/// </summary>
	public virtual void PostMessage()
	{
		this.CancelMessage();
	}

	public virtual void RefreshMission()
	{
		this.PopulateMission();
		this.EvaluateMission();
		this.PromoteMission();
	}

	public abstract void PopulateMission();

	/// <summary>
	/// Releases and drops the missions that ended (succeeded, failed or were interrupted).
	/// </summary>
	public virtual void EvaluateMission()
	{
		for (int index = this.Missions.Count - 1; index >= 0; index--)
		{
			if (AICommander.IsEnded(this.Missions[index]))
			{
				this.CancelMission(this.Missions[index]);
			}
		}
	}

	/// <summary>
	/// The missions still at work are ticked again this turn.
	/// </summary>
	public virtual void PromoteMission()
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			if (!AICommander.IsEnded(this.Missions[index]))
			{
				this.Missions[index].State = TickableState.NeedTick;
			}
		}
	}

	/// <summary>
	/// True when every mission ended; with forceStep, a mission that does not run yet (still
	/// initializing or waiting for its army) counts as ended too.
	/// </summary>
	public virtual bool IsMissionFinished(bool forceStep)
	{
		for (int index = 0; index < this.Missions.Count; index++)
		{
			AICommanderMission mission = this.Missions[index];
			if (!AICommander.IsEnded(mission) && (!forceStep || mission.Completion == AICommanderMission.AICommanderMissionCompletion.Running))
			{
				return false;
			}
		}
		return true;
	}

	public virtual int GetRecruiterLevel(AICommanderMission mission)
	{
		return AICommander.DefaultRecruiterLevel;
	}

	public void CancelMission(AICommanderMission mission)
	{
		if (mission == null)
		{
			return;
		}
		mission.Release();
		this.Missions.Remove(mission);
	}

	public AICommanderMission PopulationFirstMissionFromCategory(StaticString category, params object[] parameters)
	{
		Tags tags = new Tags();
		tags.AddTag(category);
		return this.PopulationFirstMissionFromCategory(tags, parameters);
	}

	/// <summary>
	/// Creates, sets up (its parameters, then Load, which reads the definition's parameters) and adds the
	/// mission of the first definition whose category is the set of tags (in any order); null when none is.
	/// </summary>
	public AICommanderMission PopulationFirstMissionFromCategory(Tags tags, params object[] parameters)
	{
		IDatabase<AICommanderMissionDefinition> database = Databases.GetDatabase<AICommanderMissionDefinition>(false);
		if (database == null)
		{
			return null;
		}
		string[] wanted = tags.ToString().Split(StringHelper.Separators, StringSplitOptions.RemoveEmptyEntries);
		foreach (AICommanderMissionDefinition definition in database)
		{
			if (definition.Category.ToString().Split(StringHelper.Separators, StringSplitOptions.RemoveEmptyEntries).Length != wanted.Length || !Array.TrueForAll(wanted, (string tag) => definition.Category.Contains(tag.Trim())))
			{
				continue;
			}
			Type type = string.IsNullOrEmpty(definition.Type) ? null : Type.GetType(definition.Type);
			if (type == null || type.IsAbstract || !typeof(AICommanderMission).IsAssignableFrom(type))
			{
				continue;
			}
			AICommanderMission mission = (AICommanderMission)Activator.CreateInstance(type);
			mission.Initialize(this);
			mission.SetParameters(definition, parameters);
			mission.Load();
			this.Missions.Add(mission);
			return mission;
		}
		return null;
	}

	public virtual void ReadXml(XmlReader reader)
	{
		this.messageID = reader.GetAttribute<ulong>("MessageID");
		reader.ReadStartElement();
		if (!reader.IsStartElement("Missions"))
		{
			return;
		}
		if (reader.IsEmptyElement())
		{
			reader.Skip();
			return;
		}
		reader.ReadStartElement("Missions");
		while (reader.IsStartElement("Mission"))
		{
			Type type = Type.GetType(reader.GetAttribute("Type"));
			if (type == null || type.IsAbstract || !typeof(AICommanderMission).IsAssignableFrom(type))
			{
				reader.Skip();
				continue;
			}
			AICommanderMission mission = (AICommanderMission)Activator.CreateInstance(type);
			mission.Initialize(this);
			reader.ReadElementSerializable<AICommanderMission>("Mission", ref mission);
			this.Missions.Add(mission);
		}
		reader.ReadEndElement("Missions");
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("MessageID", this.messageID);
		writer.WriteStartElement("Missions");
		writer.WriteAttributeString<int>("Count", this.Missions.Count);
		for (int index = 0; index < this.Missions.Count; index++)
		{
			AICommanderMission mission = this.Missions[index];
			writer.WriteElementSerializable<AICommanderMission>("Mission", ref mission);
		}
		writer.WriteEndElement();
	}

	private static bool IsEnded(AICommanderMission mission)
	{
		return mission.Completion == AICommanderMission.AICommanderMissionCompletion.Success || mission.Completion == AICommanderMission.AICommanderMissionCompletion.Fail || mission.Completion == AICommanderMission.AICommanderMissionCompletion.Interrupted;
	}

	private void CancelMessage()
	{
		if (this.messageID == 0UL || this.AIPlayer == null)
		{
			return;
		}
		BlackboardMessage message = this.AIPlayer.Blackboard.GetMessage(this.messageID);
		if (message != null)
		{
			message.State = BlackboardMessage.StateValue.Message_Canceled;
			this.AIPlayer.Blackboard.CancelMessage(message);
		}
		this.messageID = 0UL;
	}
}
