/*
 * Holds serializable zoom tuning: elevation limits (unbounded above by default), the angle at each
 * limit, curves mapping 0 to 1 for zoom angle and distance, and speeds.
 */
using UnityEngine;

[System.Serializable]
public class WorldElevationSettings
{
	public float AngleAtMaxElevation = 90f;
	public float AngleAtMinElevation = 50f;
	
	public float MinElevation = 3f;
	public float MaxElevation = float.PositiveInfinity;
	
	public AnimationCurve ZoomAngleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve ZoomDistanceCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	
	public float ZoomSmoothSpeed = 0.2f;
	public float ZoomSpeedCoef = 10f;
}
