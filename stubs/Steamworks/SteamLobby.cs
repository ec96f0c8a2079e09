// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): a lobby as one user's client sees it.
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// Lobby data, members with their member data, and the game server bound to the lobby.
    /// </summary>
    internal class SteamLobby
    {
        public ulong ID;

        public ulong Owner;

        public ELobbyType Type;

        public ulong GameServer;

        public readonly Dictionary<string, string> Data = new Dictionary<string, string>();

        public readonly List<ulong> Members = new List<ulong>();

        public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();

        public void AddMember(ulong member)
        {
            if (!this.Members.Contains(member))
            {
                this.Members.Add(member);
                this.MemberData[member] = new Dictionary<string, string>();
            }
        }

        public void RemoveMember(ulong member)
        {
            this.Members.Remove(member);
            this.MemberData.Remove(member);
        }

        public void SetMemberData(ulong member, string key, string value)
        {
            Dictionary<string, string> data;
            if (this.MemberData.TryGetValue(member, out data))
            {
                data[key] = value;
            }
        }
    }
}
