/// <summary>
/// Gives path point colors for current-turn, next-turn and invalid points. It hands out path point
/// instances by type and variation, which are given back through ReleasePathPointInstance.
/// </summary>
public interface IPathPointProvider
{
    UnityEngine.Color GetCurrentTurnPathPointColor();

    UnityEngine.Color GetInvalidPathPointColor();

    UnityEngine.Color GetNextTurnsPathPointColor();

    PathPointInstance GetPathPointInstance(PathPointInstance.PathPointType pathPointType, int variationIndex = 0);

    void ReleasePathPointInstance(PathPointInstance pathPointInstance);
}
