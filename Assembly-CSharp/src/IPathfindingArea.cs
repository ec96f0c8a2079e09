/// <summary>
/// An area that tests whether a world position lies inside it, given world parameters.
/// </summary>
public interface IPathfindingArea
{
    bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters);
}
