using System;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Raised by ISteamServerService when the game server's Steam side reports it (SteamServersConnected).
    /// </summary>
    public class SteamServersConnectedEventArgs : EventArgs
    {
    }
}
