/// <summary>
/// A game entity locked or unlocked by another entity's GUID, which exposes IsLocked.
/// </summary>
public interface ILockableTarget : IGameEntity
{
    bool IsLocked { get; }

    void Lock(GameEntityGUID lockedByGuid, bool locked);
}
