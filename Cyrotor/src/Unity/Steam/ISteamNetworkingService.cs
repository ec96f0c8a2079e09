using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Raises MessageReceived for each message that arrives at the user or at its game server.
    /// </summary>
    public interface ISteamNetworkingService : IService
    {
        event EventHandler<SteamNetworkingMessageReceivedEventArgs> MessageReceived;
    }
}
