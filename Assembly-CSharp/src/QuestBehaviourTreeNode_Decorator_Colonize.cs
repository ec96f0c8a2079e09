/*
 * Records a colonized city, and the villages of its region's minor empire, as quest variables.
 * Execute succeeds on every colonize event. It stores the city under Output_ColonizedCityVarName
 * and its GUID in the serialized CityGUID, then stores the villages. After a reload, Initialize
 * uses CityGUID to rebuild both variables from the entity repository. A village condition reading
 * Output_ColonizedCityVillagesVarName can then resolve them.
 */
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

using UnityEngine;

public class QuestBehaviourTreeNode_Decorator_Colonize : QuestBehaviourTreeNode_Decorator<EventColonize>
{
	public QuestBehaviourTreeNode_Decorator_Colonize()
	{
        this.CityGUID = GameEntityGUID.Zero;
	}

    [XmlAttribute]
    public string Output_ColonizedCityVarName
    {
        get;
        set;
    }

    [XmlAttribute]
    public string Output_ColonizedCityVillagesVarName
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

	protected override State Execute(QuestBehaviour questBehaviour, EventColonize e, params object[] parameters)
	{
        // An existing variable is reused, so repeated events overwrite the stored city rather than
        // add another variable.
        QuestVariable item = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == this.Output_ColonizedCityVarName);
        if (item == null)
        {
            item = new QuestVariable(this.Output_ColonizedCityVarName);
            questBehaviour.QuestVariables.Add(item);
        }
        item.Object = e.City;
        this.CityGUID = e.City.GUID;
		
		AddCitysVillagesToQuestVariable (questBehaviour, e.City);
		
        return State.Success;
	}

	protected void AddCitysVillagesToQuestVariable(QuestBehaviour questBehaviour, City city)
	{
        // A region without a minor empire has no villages to store, and an earlier villages
        // variable is left as it was.
        if (city == null || city.Region == null || city.Region.MinorEmpire == null)
        {
            return;
        }
        // Villages are read from the minor empire's BarbarianCouncil agency.
        BarbarianCouncil agency = city.Region.MinorEmpire.GetAgency<BarbarianCouncil>();
        if (agency == null || agency.Villages == null)
        {
            return;
        }
        QuestVariable item = questBehaviour.QuestVariables.FirstOrDefault((QuestVariable match) => match.Name == this.Output_ColonizedCityVillagesVarName);
        if (item == null)
        {
            item = new QuestVariable(this.Output_ColonizedCityVillagesVarName);
            questBehaviour.QuestVariables.Add(item);
        }
        // The agency's Villages value becomes the variable's object; a condition reading this name
        // as villages turns it into GUIDs on first use.
        item.Object = agency.Villages;
	}

	protected override bool Initialize(QuestBehaviour questBehaviour)
	{
		// The rebuild runs only after a reload: the GUID is nonzero but no city variable exists.
		if (this.CityGUID != GameEntityGUID.Zero && !questBehaviour.QuestVariables.Exists((QuestVariable match) => match.Name == this.Output_ColonizedCityVarName))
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
			QuestVariable item = new QuestVariable(this.Output_ColonizedCityVarName);
			item.Object = city;
			questBehaviour.QuestVariables.Add(item);
			// The villages are restored as well, because this node keeps no GUIDs of its own for
			// them.
			AddCitysVillagesToQuestVariable(questBehaviour, city);
		}
		return base.Initialize(questBehaviour);
	}
}
