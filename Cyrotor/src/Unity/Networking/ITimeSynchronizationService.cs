using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Networking
{
    /// <summary>
    /// A clock shared by the members of a lobby: the lobby owner's clock, estimated by the others.
    /// </summary>
    public interface ITimeSynchronizationService : IService
    {
        /// <summary>Seconds on the shared clock.</summary>
        double Time { get; }

        /// <summary>True once at least one estimate of the owner's clock is in (at once for the owner).</summary>
        bool PartiallySynchronized { get; }
    }
}
