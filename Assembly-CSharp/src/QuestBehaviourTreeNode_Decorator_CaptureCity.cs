/*
 * Reacts to a city changing owner and succeeds only when the quest's initiator is the new owner.
 * If a target city variable is set and resolves, the captured city must also be that target. On
 * success the city goes into the variable named by Output_CapturedCityVarName and its GUID into
 * the serialized CityGUID. After a reload, Initialize rebuilds that variable from CityGUID and
 * returns false if any service or entity lookup fails.
 */
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class QuestBehaviourTreeNode_Decorator_CaptureCity : QuestBehaviourTreeNode_Decorator<EventSwapCity>
{
	public QuestBehaviourTreeNode_Decorator_CaptureCity()
	{
		this.CityGUID = GameEntityGUID.Zero;
		this.TargetCityVarName = string.Empty;
	}

    [XmlAttribute]
    public string Output_CapturedCityVarName
    {
        get;
        set;
    }

    [XmlAttribute]
    public string TargetCityVarName
    {
        get;
        set;
    }

    [XmlElement]
    public ulong CityGUID
    {
        get;
        set;
    }

	protected override State Execute(QuestBehaviour questBehaviour, EventSwapCity e, params object[] parameters)
	{
		if (e.NewOwnerEmpireIndex == questBehaviour.Initiator.Index)
		{
			City targetCity;
			// An empty name, or a named variable that cannot be read, skips the target test, so
			// any city passes.
			if (this.TargetCityVarName != string.Empty && questBehaviour.TryGetQuestVariableValueByName<City>(this.TargetCityVarName, out targetCity) && targetCity.GUID != e.City.GUID)
				return State.Failure;
			// An existing variable is reused, so a later capture overwrites the stored city
			// instead of adding a duplicate.
			QuestVariable item = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == this.Output_CapturedCityVarName);
			if (item == null)
			{
				item = new QuestVariable(this.Output_CapturedCityVarName);
				questBehaviour.QuestVariables.Add(item);
			}
			item.Object = e.City;
			this.CityGUID = e.City.GUID;
			return State.Success;
		}
		return State.Failure;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// A zero GUID means nothing has been captured yet, and an existing variable means nothing
		// needs restoring; either one skips the rebuild.
		if (this.CityGUID != GameEntityGUID.Zero && !questBehaviour.QuestVariables.Exists((QuestVariable match) => match.Name == this.Output_CapturedCityVarName))
		{
			IGameService service = Services.GetService<IGameService>();
			if (service == null)
			{
				return false;
			}
			IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
			if (gameEntityRepositoryService == null)
			{
				return false;
			}
			IGameEntity entity;
			if (!gameEntityRepositoryService.TryGetValue(this.CityGUID, out entity))
			{
				return false;
			}
			City city = entity as City;
			if (city == null)
			{
				return false;
			}
			QuestVariable item = new QuestVariable(this.Output_CapturedCityVarName);
			item.Object = city;
			questBehaviour.QuestVariables.Add(item);
		}
		return base.Initialize(questBehaviour);
	}
}
