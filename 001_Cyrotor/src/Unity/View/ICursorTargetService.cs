using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The cursor target service (given by the CursorManager).
    /// </summary>
    public interface ICursorTargetService : IService
    {
    }
}
