/*
 * Writable diplomatic contract repository service that adds clearing and unregistering, by entity
 * or by GUID, to enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IDiplomaticContractRepositoryControl : IService, IEnumerable, IEnumerable<DiplomaticContract>, IRepositoryService<DiplomaticContract>
{
    void Clear();

    void Unregister(IGameEntity gameEntity);

    void Unregister(GameEntityGUID guid);
}
