/*
 * Repository service for battle encounters that can be enumerated, cleared and searched by GUID
 * through TryGetValue.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public interface IBattleEncounterRepositoryService : IService, IEnumerable, IEnumerable<BattleEncounter>, IRepositoryService<BattleEncounter>
{
    void Clear();
    bool TryGetValue(GameEntityGUID guid, out BattleEncounter battleEncounter);
}
