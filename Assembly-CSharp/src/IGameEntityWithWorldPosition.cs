/// <summary>
/// A game entity that stands on a tile of the world.
/// </summary>
public interface IGameEntityWithWorldPosition : IGameEntity
{
	WorldPosition WorldPosition { get; }
}
