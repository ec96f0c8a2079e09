/*
 * Exposes a generation number and the turn of the last refill. It also offers hero renaming,
 * skill-point allocation and Try-style picking of a unit by GUID, optionally filtered by Tags.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IHeroManagementService : IService
{
    int GenerationNumber { get; }

    int TurnWhenLastRefilled { get; }

    void AssignNewUserDefinedName(Unit unit);

    bool TryAllocateSkillPoints(Unit unit);

    bool TryPick(GameEntityGUID gameEntityGUID, out Unit unit);

    bool TryPick(GameEntityGUID gameEntityGUID, out Unit unit, Tags tags);
}
