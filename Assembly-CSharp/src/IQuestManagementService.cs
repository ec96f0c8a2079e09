using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// The quest manager as quest nodes, instructions and panels see it: which quests run, the markers the quests put
/// on the map and the targets they lock.
/// </summary>
public interface IQuestManagementService : IService
{
	bool IsQuestRunningForEmpire(string questDefinitionName, Empire empire);

	void LockQuestTarget(QuestTarget questTarget, Empire empire);

	void UnlockQuestTarget(QuestTarget questTarget, Empire empire);

	void Register(QuestMarker questMarker);

	void Unregister(QuestMarker questMarker);

	bool TryGetMarkerByBoundTargetGUID(GameEntityGUID boundTargetGUID, out QuestMarker questMarker);

	IEnumerable<QuestMarker> GetMarkersByQuestGUID(GameEntityGUID questGUID);
}
