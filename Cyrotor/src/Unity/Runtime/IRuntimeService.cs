using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Runtime
{
    /// <summary>
    /// Gives the running runtime, whose state machine runs the runtime states.
    /// </summary>
    public interface IRuntimeService : IService
    {
        Runtime Runtime { get; }
    }
}
