/*
 * Declares the game server's three Steam connection events; SteamManager implements it by
 * re-raising the matching SteamGameServer events with itself as sender and new argument objects.
 */
using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Reports the game server's connection to Steam.
    /// </summary>
    public interface ISteamServerService : IService
    {
        event EventHandler<SteamServersConnectedEventArgs> ServerSteamServersConnected;

        event EventHandler<SteamServerConnectFailureEventArgs> ServerSteamServerConnectFailure;

        event EventHandler<SteamServersDisconnectedEventArgs> ServerSteamServersDisconnected;
    }
}
