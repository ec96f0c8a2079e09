using System;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Raised by ISteamServerService when the game server's Steam side reports it (SteamServerConnectFailure).
    /// </summary>
    public class SteamServerConnectFailureEventArgs : EventArgs
    {
    }
}
