using UnityEngine;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Moves a view's camera; the camera service hands it on to whoever asks for the current camera.
    /// </summary>
    public interface ICameraController
    {
        Camera Camera { get; }
    }
}
