using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the camera service: the focused view sets its camera controller, whose camera is the current one.
    /// </summary>
    public class CameraManager : Manager, ICameraService
    {
        public Camera Camera
        {
            get { return this.CameraController != null ? this.CameraController.Camera : null; }
        }

        public ICameraController CameraController { get; set; }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ICameraService>(this);
        }
    }
}
