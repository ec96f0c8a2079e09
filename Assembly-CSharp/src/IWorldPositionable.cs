/// <summary>
/// Anything that reports a WorldPosition.
/// </summary>
public interface IWorldPositionable
{
	WorldPosition WorldPosition { get; }
}
