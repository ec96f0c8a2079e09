using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Gives the local user's Steam matchmaking (lobbies).
    /// </summary>
    public interface ISteamMatchMakingService : IService
    {
        SteamMatchMaking SteamMatchMaking { get; }
    }
}
