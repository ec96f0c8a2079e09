using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Debug
{
    /// <summary>
    /// The debug manager; it gives no service of its own.
    /// </summary>
    public class DebugManager : Manager
    {
    }
}
