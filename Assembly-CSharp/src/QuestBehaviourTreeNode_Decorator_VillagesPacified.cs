/*
 * Completes a quest step when villages from a chosen set are pacified, either any one of them or
 * all of them, depending on TargetOption. The set comes from VillagesGUIDs or, when that is null,
 * from a quest variable whose villages' GUIDs are copied into it. RetrieveVillages resolves those
 * GUIDs to Village entities once and caches them. Execute reacts only to pacification events for a
 * village in that cache, then reads each village's HasBeenPacified flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestBehaviourTreeNode_Decorator_VillagesPacified : QuestBehaviourTreeNode_Decorator<EventVillagePacified>
{
	/// <summary>
	/// Cache filled by RetrieveVillages; Initialize clears it so the list is rebuilt from the
	/// GUIDs.
	/// </summary>
	[XmlIgnore]
	protected List<Village> villages;

	public QuestBehaviourTreeNode_Decorator_VillagesPacified()
	{
		villages = null;
		VillagesGUIDs = null;
		// All is the default here, unlike the destroyed-villages node, which defaults to Any.
		TargetOption = VillagesPacifiedTargetOption.All;
	}

	[Flags]
	public enum VillagesPacifiedTargetOption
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
	public VillagesPacifiedTargetOption TargetOption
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

	protected override State Execute(QuestBehaviour questBehaviour, EventVillagePacified e, params object[] parameters)
	{
		RetrieveVillages(questBehaviour);
		// The event's village must belong to the cached set; with All, success comes only once
		// every village in the set reports HasBeenPacified.
		if (villages != null && villages.Contains(e.Village) && ((TargetOption == VillagesPacifiedTargetOption.All && HaveAllVillagesBeenPacified()) || (TargetOption == VillagesPacifiedTargetOption.Any && HasOneVillageBeenPacified())))
		{
			return State.Success;
		}
		return State.Failure;
	}

	protected bool HaveAllVillagesBeenPacified()
	{
		foreach (Village village in villages)
		{
			if (!village.HasBeenPacified)
			{
				return false;
			}
		}
		return true;
	}

	protected bool HasOneVillageBeenPacified()
	{
		foreach (Village village in villages)
		{
			if (village.HasBeenPacified)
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
