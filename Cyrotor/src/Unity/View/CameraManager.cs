using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the camera service: the focused view sets its camera controller, which the manager binds to its camera (made
    /// under it, as no scene ships, with the image effects that the video settings switch); the controller's camera is
    /// the current one. Until a view sets one, the camera is the manager's own.
    /// </summary>
    public class CameraManager : Manager, ICameraService
    {
        private Camera defaultCamera;

        private ICameraController cameraController;

        public Camera Camera
        {
            get { return this.CameraController != null ? this.CameraController.Camera : this.defaultCamera; }
        }

        public ICameraController CameraController
        {
            get
            {
                return this.cameraController;
            }

            set
            {
                if (this.cameraController == value)
                {
                    return;
                }

                if (this.cameraController != null)
                {
                    this.cameraController.OnUnbindCamera();
                }

                this.cameraController = value;
                if (this.cameraController != null)
                {
                    this.cameraController.OnBindCamera(this.defaultCamera);
                }
            }
        }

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
