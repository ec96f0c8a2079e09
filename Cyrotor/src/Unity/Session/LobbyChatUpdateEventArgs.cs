/*
 * Reports one membership change; Session sets Entered from whether the member is in the member
 * list when Steam reports the update, so false means left.
 */
using System;
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// A member entered or left the lobby.
    /// </summary>
    public class LobbyChatUpdateEventArgs : EventArgs
    {
        public LobbyChatUpdateEventArgs(SteamID steamIDMember, bool entered)
        {
            this.SteamIDMember = steamIDMember;
            this.Entered = entered;
        }

        public SteamID SteamIDMember { get; private set; }

        public bool Entered { get; private set; }
    }
}
