/*
 * Completes a quest step when villages from a chosen set are destroyed, either any one of them or
 * all of them, depending on TargetOption. The set comes from VillagesGUIDs or, when that is null,
 * from a quest variable whose villages' GUIDs are copied into it. RetrieveVillages resolves those
 * GUIDs to Village entities once and caches them. Execute reacts only to destruction events for a
 * village in that cache, then checks the whole set through each village's BarbarianCouncil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestBehaviourTreeNode_Decorator_VillagesDestroyed : QuestBehaviourTreeNode_Decorator<EventVillageDestroyed>
{
	/// <summary>
	/// Cache filled by RetrieveVillages; Initialize clears it so the list is rebuilt from the
	/// GUIDs.
	/// </summary>
	[XmlIgnore]
	protected List<Village> villages;

	public QuestBehaviourTreeNode_Decorator_VillagesDestroyed()
	{
		// TargetOption is not set here, so it keeps its default of Any.
		VillagesGUIDs = null;
	}

	[Flags]
	public enum VillagesDestroyedTargetOption
	{
		Any = 0,
		All = 1
	}

	[XmlAttribute("VillagesVarName")]
	public string VillagesVarName
	{
		get;
		set;
	}

	[XmlAttribute("TargetOption")]
	public VillagesDestroyedTargetOption TargetOption
	{
		get;
		set;
	}

	[XmlElement]
	public ulong[] VillagesGUIDs
	{
		get;
		set;
	}

	protected override State Execute(QuestBehaviour questBehaviour, EventVillageDestroyed e, params object[] parameters)
	{
		RetrieveVillages(questBehaviour);
		if (villages != null && villages.Contains(e.Village) && ((TargetOption == VillagesDestroyedTargetOption.All && HaveAllVillagesBeenDestroyed()) || (TargetOption == VillagesDestroyedTargetOption.Any && HasOneVillageBeenDestroyed())))
		{
			return State.Success;
		}
		return State.Failure;
	}

	protected bool HaveAllVillagesBeenDestroyed()
	{
		// A village whose empire has no BarbarianCouncil is not checked, so it never blocks the
		// All result.
		foreach (Village village in villages)
		{
			BarbarianCouncil barbarianCouncil = village.Empire.GetAgency<BarbarianCouncil>();
			if (barbarianCouncil != null && !barbarianCouncil.IsVillageDestroyed(village))
			{
				return false;
			}
		}
		return true;
	}

	protected bool HasOneVillageBeenDestroyed()
	{
		foreach (Village village in villages)
		{
			BarbarianCouncil barbarianCouncil = village.Empire.GetAgency<BarbarianCouncil>();
			if (barbarianCouncil != null && barbarianCouncil.IsVillageDestroyed(village))
			{
				return true;
			}
		}
		return false;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		villages = null;
		RetrieveVillages(questBehaviour);
		return base.Initialize(questBehaviour);
	}

	protected void RetrieveVillages(QuestBehaviour questBehaviour)
	{
		if (villages != null)
		{
			return;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		// With VillagesGUIDs null and no such variable, villages stays null and Execute returns
		// Failure until a later call finds the data.
		if (VillagesGUIDs == null && questBehaviour.TryGetQuestVariableValueByName(VillagesVarName, out IEnumerable<Village> value))
		{
			int villageCount = value.Count();
			VillagesGUIDs = new ulong[villageCount];
			int villageIndex = 0;
			foreach (Village village in value)
			{
				VillagesGUIDs[villageIndex] = (ulong)village.GUID;
				villageIndex++;
			}
		}
		if (VillagesGUIDs != null)
		{
			villages = new List<Village>();
			for (int i = 0; i < VillagesGUIDs.Length; i++)
			{
				// GUIDs the repository cannot resolve to a Village are dropped, so the cache may
				// be shorter than VillagesGUIDs.
				if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)VillagesGUIDs[i], out IGameEntity entity) && entity is Village village)
				{
					villages.Add(village);
				}
			}
		}
	}
}
