/*
 * World positioning service converting between WorldPosition and vectors: 3D and 2D absolute
 * positions, and a world position from a vector. It also gives Y and altitude lookups, including a
 * radius variant, and picks world info by mask into ref outputs. Further members look up patches,
 * constrain relative positions and fix cyclic inconsistencies in waypoints, returning an int. It
 * exposes the world rectangle.
 */
using Cyrotor.Unity.Framework;


public interface IGlobalPositionningService : IService
{
    UnityEngine.Rect WorldRectangle { get; }

    int FixCyclicInconsistencies(ref UnityEngine.Vector3[] waypoints);

    WorldPosition FromRelativeToConstrainedWorldPosition(WorldPosition worldPosition);

    UnityEngine.Vector3 Get3DPosition(WorldPosition worldPosition);

    WorldPatch GetWorldPatch(WorldPosition worldPosition);

    float GetAltitudeFromAbsoluteWorldPosition(UnityEngine.Vector3 absoluteWorldPosition);

    float GetAltitudeWithRadiusFromAbsoluteWorldPosition(UnityEngine.Vector3 absoluteWorldPosition, float radius);

    bool GetWorldInfoFromAbsoluteWorldPosition(UnityEngine.Vector3 absoluteWorldPosition, int pickMask, bool firstHit, ref float height, ref int outPickMask);

    WorldPosition GetWorldPosition(UnityEngine.Vector3 position);

    float GetYPosition(UnityEngine.Vector3 position);

    UnityEngine.Vector3 GetAbsoluteWorldPosition2D(WorldPosition worldPosition);
}
