/*
 * Base for layers that drive a component of type T on the world view's camera. Awake disables the
 * component so subclass Update does not run early. OnLoad then looks up the camera controller and
 * the T on its camera, enabling the component when both exist and destroying it otherwise, so
 * Update first runs with Target and WorldViewCameraController both set.
 */
using System.Collections;

using UnityEngine;

[System.Serializable]
public abstract class AnimationCurveLayer<T> : Layer where T : UnityEngine.Behaviour
{
    protected AnimationCurveLayer()
    {
    }

    public T Target { get; private set; }
    protected IWorldViewCameraController WorldViewCameraController { get; set; }

    protected override void Awake()
    {
        base.Awake();
        enabled = false;
    }
    
    protected override IEnumerator OnLoad(WorldViewTechnique worldViewTechnique)
    {
        yield return base.OnLoad(worldViewTechnique);

        WorldViewCameraController = worldViewTechnique.WorldView.CameraController as IWorldViewCameraController;

        if (WorldViewCameraController == null)
        {
            Destroy(this);
        }
        else
        {
            Target = WorldViewCameraController.Camera.GetComponent<T>();

            if (Target == null)
            {
                Destroy(this);
            }
            else
            {
                // Activer le monitor
                enabled = true;
            }
        }
    }
}
