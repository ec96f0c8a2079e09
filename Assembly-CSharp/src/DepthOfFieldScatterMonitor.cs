/*
 * Each frame, sets the depth of field focal length from a curve sampled at the camera's elevation.
 */
using UnityEngine;

public class DepthOfFieldScatterMonitor : AnimationCurveLayer<DepthOfFieldScatter>
{
    public AnimationCurve FocalLength;

    protected override void Update()
    {
        base.Update();

        Target.focalLength = FocalLength.Evaluate(WorldViewCameraController.Elevation);
    }
}
