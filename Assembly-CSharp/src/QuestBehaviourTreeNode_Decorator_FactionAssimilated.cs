/*
 * Succeeds when the assimilated faction's name equals FactionName, and fails otherwise, including
 * for a null faction. Initialize fills FactionName once from the variable named
 * FactionNameVarName, and only if the faction database holds that name. FactionName is serialized,
 * so a reloaded node skips the lookup.
 */
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class QuestBehaviourTreeNode_Decorator_FactionAssimilated : QuestBehaviourTreeNode_Decorator<EventFactionAssimilated>
{
	public QuestBehaviourTreeNode_Decorator_FactionAssimilated()
	{
		this.FactionName = string.Empty;
	}

    [XmlAttribute("FactionNameVarName")]
    public string FactionNameVarName
    {
        get;
        set;
    }

    [XmlElement]
    public string FactionName
    {
        get;
        set;
    }

	protected override State Execute(QuestBehaviour questBehaviour, EventFactionAssimilated e, params object[] parameters)
	{
		if (e.Faction != null && e.Faction.Name == this.FactionName)
		{
			return State.Success;
		}

		return State.Failure;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		if (this.FactionName == string.Empty)
		{
			string value;
			// Any failed step returns false and leaves FactionName empty, so the next Initialize
			// tries again.
			if (!questBehaviour.TryGetQuestVariableValueByName<string>(this.FactionNameVarName, out value))
			{
				return false;
			}
			IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
			if (database == null)
			{
				return false;
			}
			Faction faction = null;
			if (!database.TryGetValue(value, out faction))
			{
				return false;
			}
			this.FactionName = value;
		}
		return true;
	}
}
