using Cyrotor.Unity.Framework;
using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The camera service (given by the CameraManager): the focused view's camera controller and its camera.
    /// </summary>
    public interface ICameraService : IService
    {
        Camera Camera { get; }

        ICameraController CameraController { get; set; }
    }
}
