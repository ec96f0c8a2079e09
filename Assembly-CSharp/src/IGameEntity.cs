/// <summary>
/// Game entity identified by a GUID.
/// </summary>
public interface IGameEntity
{
    GameEntityGUID GUID { get; }
}
