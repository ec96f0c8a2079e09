/*
 * A quest prerequisite that resolves its target to a simulation object for a quest behaviour. The
 * target "$Empire" resolves to the behaviour's initiator; otherwise the quest variable named by
 * Target is tried first, and then the stored TargetGUID is looked up in the game's entity
 * repository. A successful variable lookup stores the entity's GUID in TargetGUID, so later calls
 * can still find it by GUID even when the variable no longer yields it.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class QuestBehaviourPrerequisites : QuestPrerequisites
{
	protected SimulationObjectWrapper targetSimulationObjectWrapper;

	public QuestBehaviourPrerequisites()
	{
		TargetGUID = 0UL;
		targetSimulationObjectWrapper = null;
	}
	
	[XmlElement]
	public ulong TargetGUID { get; set; }

	public bool Initialize(QuestBehaviour questBehaviour)
	{
		// Fails only when no target text is set; a target that resolves to null still returns
		// true.
		if (string.IsNullOrEmpty(XmlSerializableTarget))
		{
			return false;
		}
		targetSimulationObjectWrapper = GetTargetSimulationObjectWrapper(questBehaviour);
		return true;
	}

	public SimulationObjectWrapper GetTargetSimulationObjectWrapper(QuestBehaviour questBehaviour)
	{
		if (XmlSerializableTarget == "$Empire")
		{
			targetSimulationObjectWrapper = questBehaviour.Initiator;
			return targetSimulationObjectWrapper;
		}
		IGameEntity gameEntity;
		// The variable must hold a non-null SimulationObjectWrapper with a non-zero GUID; anything
		// else falls through to the GUID lookup.
		if (questBehaviour.TryGetQuestVariableValueByName(Target, out gameEntity) && gameEntity != null && gameEntity.GUID != GameEntityGUID.Zero && (gameEntity is SimulationObjectWrapper))
		{
			TargetGUID = gameEntity.GUID;
			targetSimulationObjectWrapper = gameEntity as SimulationObjectWrapper;
			return targetSimulationObjectWrapper;
		}
		// A zero TargetGUID, or a missing game or repository service, makes the method return
		// null.
		if (TargetGUID != GameEntityGUID.Zero)
		{
			IGameService service = Services.GetService<IGameService>();
			if (service == null || service.Game == null)
			{
				return null;
			}
			Game game = service.Game as Game;
			if (game == null)
			{
				return null;
			}
			IGameEntityRepositoryService gameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
			if (gameEntityRepositoryService == null)
			{
				return null;
			}
			if (gameEntityRepositoryService.TryGetValue(TargetGUID, out gameEntity) && gameEntity != null && gameEntity.GUID != GameEntityGUID.Zero && (gameEntity is SimulationObjectWrapper))
			{
				TargetGUID = gameEntity.GUID;
				targetSimulationObjectWrapper = gameEntity as SimulationObjectWrapper;
				return targetSimulationObjectWrapper;
			}
		}
		return null;
	}
}
