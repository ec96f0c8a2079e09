/*
 * Decides whether a quest's chosen villages have been pacified. It reports Success once all of
 * them, or at least one, are pacified, as TargetOption picks, and Running otherwise.
 * RetrieveVillages resolves the villages and caches them in the villages list, and Initialize
 * clears that cache first. GUIDs are copied from the named quest variable only while VillagesGUIDs
 * is null, so once they are stored or read back from XML they fix which villages are watched.
 */
#region Header

using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

#endregion

public class QuestBehaviourTreeNode_ConditionCheck_VillagesPacified : QuestBehaviourTreeNode_ConditionCheck
{
	#region Fields

	/// <summary>
	/// Excluded from XML, so after a reload it is rebuilt from VillagesGUIDs; null means not yet
	/// resolved.
	/// </summary>
	[XmlIgnore]
	protected List<Village> villages;

	#endregion

	#region Constructors and Finalizers

	public QuestBehaviourTreeNode_ConditionCheck_VillagesPacified()
	{
		this.VillagesGUIDs = null;
		this.villages = null;
	}
	#endregion

	#region Enums

	[System.Flags]
	public enum VillagesDestroyedTargetOption : int
	{
		Any  = 0x00000,
		All  = 0x00001,
	}

	#endregion

	#region Properties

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

    /// <summary>
    /// Serialized village GUIDs; this, not the live list, is what survives saving and loading.
    /// </summary>
    [XmlElement]
    public ulong[] VillagesGUIDs
    {
        get;
        set;
    }

	#endregion

	#region Methods

	public override State CheckCondition(QuestBehaviour questBehaviour, params object[] parameters)
	{
		this.RetrieveVillages (questBehaviour);
		// Null when neither stored GUIDs nor the quest variable were available; the node then
		// keeps running rather than failing.
		if (this.villages != null) 
		{
			// With three villages and one pacified, All is false and Any is true; with an empty
			// list, All succeeds at once while Any never does.
			if ((this.TargetOption == VillagesDestroyedTargetOption.All && this.HaveAllVillagesBeenPacified ()) || (this.TargetOption == VillagesDestroyedTargetOption.Any && this.HasOneVillageBeenPacified ())) 
			{
				return State.Success;
			}
		}
		return State.Running;
	}

    public override bool Initialize(QuestBehaviour questBehaviour)
    {
        // Clearing the cache forces a fresh repository lookup, so the list points at entities of
        // the current game.
        this.villages = null;
        this.RetrieveVillages(questBehaviour);
        return base.Initialize(questBehaviour);
    }

    protected bool HaveAllVillagesBeenPacified()
    {
        foreach (Village village in this.villages)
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
        foreach (Village village in this.villages)
        {
            if (village.HasBeenPacified)
            {
                return true;
            }
        }
        return false;
    }

    protected void RetrieveVillages(QuestBehaviour questBehaviour)
    {
        if (this.villages != null)
        {
            return;
        }
        IGameService service = Services.GetService<IGameService>();
        IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
        IEnumerable<Village> enumerable;
        // The variable is read only while no GUIDs are stored; if it cannot be read, both GUIDs
        // and villages stay null.
        if ((this.VillagesGUIDs == null) && questBehaviour.TryGetQuestVariableValueByName<Village>(this.VillagesVarName, out enumerable))
        {
            int count = enumerable.Count<Village>();
            this.VillagesGUIDs = new ulong[count];
            int index = 0;
            foreach (Village village in enumerable)
            {
                this.VillagesGUIDs[index] = village.GUID;
                index++;
            }
        }
        if (this.VillagesGUIDs != null)
        {
            this.villages = new List<Village>();
            for (int i = 0; i < this.VillagesGUIDs.Length; i++)
            {
                IGameEntity item;
                // GUIDs that are missing or not villages are skipped, so three GUIDs with one gone
                // leave two entries, and All is judged on those two.
                if (gameEntityRepositoryService.TryGetValue(this.VillagesGUIDs[i], out item))
                {
                    Village village = item as Village;
                    if (village != null)
                    {
                        this.villages.Add(village);
                    }
                }
            }
        }
    }
    #endregion
}
