using System;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Raised by ISteamServerService when the game server's Steam side reports it (SteamServersDisconnected).
    /// </summary>
    public class SteamServersDisconnectedEventArgs : EventArgs
    {
    }
}
