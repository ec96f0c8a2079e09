using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Moves a view's camera; the camera service binds its camera to it (and unbinds it when another controller takes
    /// its place) and hands it on to whoever asks for the current camera.
    /// </summary>
    public interface ICameraController
    {
        Camera Camera { get; }

        void OnBindCamera(Camera camera);

        void OnUnbindCamera();
    }
}
