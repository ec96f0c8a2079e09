using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The camera service (given by the CameraManager).
    /// </summary>
    public interface ICameraService : IService
    {
        UnityEngine.Camera Camera { get; }
    }
}
