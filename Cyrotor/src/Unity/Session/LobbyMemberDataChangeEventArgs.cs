/*
 * Carries only the member's id; handlers read the new values through Session.GetLobbyMemberData,
 * because no key or value is included.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// A member's lobby data changed.
    /// </summary>
    public class LobbyMemberDataChangeEventArgs : EventArgs
    {
        public LobbyMemberDataChangeEventArgs(SteamID steamIDMember)
        {
            this.SteamIDMember = steamIDMember;
        }

        public SteamID SteamIDMember { get; private set; }
    }
}
