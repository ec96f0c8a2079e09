/// <summary>
/// A game entity whose line of sight the visibility service computes.
/// </summary>
public interface IGameEntityWithLineOfSight : IGameEntity, ILineOfSightEntity
{
}
