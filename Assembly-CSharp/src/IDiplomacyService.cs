/*
 * Diplomacy service that looks up the active contract from a proposing empire to a receiving one.
 */
using Cyrotor.Unity.Framework;

public interface IDiplomacyService : IService
{
    bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract);
}
