/*
 * Prerequisite that holds when the major empire matching the given simulation object has a quest
 * of the named definition in the required state, with Inverted flipping the outcome.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class QuestStatePrerequisite : Prerequisite
{
	[XmlAttribute]
	public string QuestDefinitionName
	{
		get;
		set;
	}

	[XmlAttribute]
	public QuestState QuestState
	{
		get;
		set;
	}

	public override bool Check(SimulationObject simulationObject)
	{
		bool result = false;
		IGameService service = Services.GetService<IGameService>();
		if (service != null)
		{
			Game game = service.Game as Game;
			if (game != null && game.Empires != null)
			{
				for (int i = 0; i < game.Empires.Length; i++)
				{
					// The scan stops with false at the first empire that is not a MajorEmpire, so
					// only major empires listed before it can match.
					if (game.Empires[i] is MajorEmpire)
					{
						if (game.Empires[i].SimulationObject.Name == simulationObject.Name)
						{
							// InProgress is answered by the quest management service; every other
							// state is read from the empire's quest journal by definition name.
							if (QuestState == QuestState.InProgress)
							{
								IQuestManagementService questManagementService = game.Services.GetService<IQuestManagementService>();
								if (questManagementService != null)
								{
									result = questManagementService.IsQuestRunningForEmpire(QuestDefinitionName, game.Empires[i]);
								}
								else
								{
									result = false;
								}
							}
							else
							{
								DepartmentOfInternalAffairs agency = game.Empires[i].GetAgency<DepartmentOfInternalAffairs>();
								if (agency != null)
								{
									result = agency.QuestJournal.Read(QuestState).Any((Quest predicate) => (string)predicate.QuestDefinition.Name == QuestDefinitionName);
								}
								else
								{
									result = false;
								}
							}
							break;
						}
					}
					else
					{
						result = false;
						break;
					}
				}
			}
		}
		if (Inverted)
		{
			result = !result;
		}
		return result;
	}
}
