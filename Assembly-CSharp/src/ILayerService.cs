/*
 * Holds camera and zoom tuning values, such as elevation angles, curves, tiles per screen and zoom
 * speeds. It returns layers by type, optionally narrowed by name.
 */
using Cyrotor.Unity.Framework;

public interface ILayerService : IService
{
    float AngleAtMaximalElevation { get; }

    float AngleAtMinimalElevation { get; }

    UnityEngine.AnimationCurve CameraElevationCurve { get; }

    UnityEngine.AnimationCurve CameraOrientationCurve { get; }

    float DeltaAzimut { get; }

    int MaximalHorizontalTilePerScreen { get; }

    int MinimalHorizontalTilePerScreen { get; }

    float ZoomGap { get; }

    float ZoomSmoothSpeed { get; }

    float ZoomSpeedFactor { get; }

    Layer GetLayer<T>() where T : Layer;

    Layer GetLayer<T>(string layerName) where T : Layer;

    /// <summary>
    /// Update takes a normalized de-zoom value, and TrimZoomDescriptors takes the maximum allowed
    /// for it.
    /// </summary>
    void UpdateZoomDescriptors(float normalizedDeZoom);

    void TrimZoomDescriptors(float maximumNormalizedDeZoom);
}
