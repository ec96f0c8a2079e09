using UnityEngine;

/// <summary>
/// Shows what its camera sees (a small 3D scene, e.g. a unit's model) in its element.
/// </summary>
public class AgePrimitiveViewport : AgePrimitive
{
    private Camera viewportCamera;

    /// <summary>
    /// The camera of the viewport, made on a child on first use.
    /// </summary>
    public Camera ViewportCamera
    {
        get
        {
            if (this.viewportCamera == null)
            {
                GameObject cameraObject = new GameObject("ViewportCamera");
                cameraObject.transform.parent = this.transform;
                this.viewportCamera = cameraObject.AddComponent<Camera>();
            }

            return this.viewportCamera;
        }
    }
}
