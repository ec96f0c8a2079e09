using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.View
{
    /// <summary>
    /// The cursor service (given by the CursorManager).
    /// </summary>
    public interface ICursorService : IService
    {
    }
}
