using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the camera service: the main camera, made under the manager (no scene ships) with the image effects that
    /// the video settings switch.
    /// </summary>
    public class CameraManager : Manager, ICameraService
    {
        public UnityEngine.Camera Camera { get; private set; }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            UnityEngine.GameObject cameraObject = new UnityEngine.GameObject("Camera");
            cameraObject.transform.parent = this.transform;
            this.Camera = cameraObject.AddComponent<UnityEngine.Camera>();
            cameraObject.AddComponent<SSAOEffect>();
            cameraObject.AddComponent<DepthOfFieldScatter>();
            Services.AddService<ICameraService>(this);
        }
    }
}
