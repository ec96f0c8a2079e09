using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the camera service: the focused view sets its camera controller, whose camera is the current one. Until a
    /// view sets one, the camera is the manager's own, made under it (no scene ships) with the image effects that the
    /// video settings switch.
    /// </summary>
    public class CameraManager : Manager, ICameraService
    {
        private Camera defaultCamera;

        public Camera Camera
        {
            get { return this.CameraController != null ? this.CameraController.Camera : this.defaultCamera; }
        }

        public ICameraController CameraController { get; set; }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            GameObject cameraObject = new GameObject("Camera");
            cameraObject.transform.parent = this.transform;
            this.defaultCamera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<SSAOEffect>();
            cameraObject.AddComponent<DepthOfFieldScatter>();
            Services.AddService<ICameraService>(this);
        }
    }
}
