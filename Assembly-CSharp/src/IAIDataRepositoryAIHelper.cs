/*
 * Service contract that maps game entity GUIDs to AI data objects. Data goes in through Register
 * and comes out through GetAIData or TryGetAIData, whose generic forms narrow the result to a
 * subtype of AIData_GameEntity. RegisterAIDataType pairs an entity type with an AI data type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;

public interface IAIDataRepositoryAIHelper : IService
{
    IEnumerable AIDataGameEntities { get; }

    AIData_GameEntity GetAIData(GameEntityGUID gameEntityGuid);

    T GetAIData<T>(GameEntityGUID gameEntityGuid) where T : AIData_GameEntity;

    void Register(GameEntityGUID gameEntityGuid, AIData_GameEntity aiData);

    void RegisterAIDataType(Type gameEntityType, Type aiDataType);

    bool TryGetAIData(GameEntityGUID gameEntityGuid, out AIData_GameEntity aiData);

    bool TryGetAIData<T>(GameEntityGUID gameEntityGuid, out T aiData) where T : AIData_GameEntity;
}
