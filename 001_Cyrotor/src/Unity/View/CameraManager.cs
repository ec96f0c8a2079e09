using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// Gives the camera service.
    /// </summary>
    public class CameraManager : Manager, ICameraService
    {
        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<ICameraService>(this);
        }
    }
}
