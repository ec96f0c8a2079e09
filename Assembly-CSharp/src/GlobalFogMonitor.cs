/*
 * Each frame, sets the fog start distance from a curve sampled at camera elevation, skipping this
 * when there is no camera controller.
 */
using UnityEngine;

public class GlobalFogMonitor : AnimationCurveLayer<GlobalFog>
{
    public AnimationCurve StartDistance;
    
    protected override void Update()
    {
        base.Update();

        if (this.WorldViewCameraController != null)
        {
            Target.startDistance = StartDistance.Evaluate(WorldViewCameraController.Elevation);
        }
    }
}
