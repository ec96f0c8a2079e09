/*
 * Camera controller that reports zoom and elevation and can focus on a world position, with both
 * focus options optional.
 */
using Cyrotor.Unity.View;

public interface IWorldViewCameraController : ICameraController
{
	float Zoom { get; }

	float Elevation { get; }

	void FocusCameraAt(WorldPosition worldPosition, bool forceCenter = false, bool forceNearestOrKeepDistance = true);
}
