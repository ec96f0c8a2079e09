// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): lobbies. A Local lobby stays in the process; any
// other kind listens on 127.0.0.1 at the port given (0: any free one), and its id carries that port, so that a
// Player of this machine joins it by id. The events are raised by RunCallbacks.
using System;
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// Lobby creation, joining, lobby and member data, and the lobby's game server.
    /// </summary>
    public class SteamMatchMaking
    {
        private const ulong NetworkLobbyPrefix = 0x0186000000000000UL;

        private readonly SteamClient client;

        internal SteamMatchMaking(SteamClient client)
        {
            this.client = client;
        }

        /// <summary>The local user entered a lobby (created or joined); Zero if joining failed.</summary>
        public event Action<SteamID> LobbyEnter;

        /// <summary>Lobby data changed (second id: the lobby) or a member's data did (second id: the member).</summary>
        public event Action<SteamID, SteamID> LobbyDataUpdate;

        /// <summary>A member entered or left the lobby (the owner leaving ends the lobby).</summary>
        public event Action<SteamID, SteamID> LobbyChatUpdate;

        internal SteamLobby Lobby { get; set; }

        /// <summary>The lobby the local user is in, or Zero.</summary>
        public SteamID CurrentLobby
        {
            get
            {
                return new SteamID(this.Lobby != null ? this.Lobby.ID : 0UL);
            }
        }

        /// <summary>The id of the network lobby that listens on the port.</summary>
        public static SteamID LobbyAtPort(ushort port)
        {
            return new SteamID(SteamMatchMaking.NetworkLobbyPrefix | port);
        }

        /// <summary>
        /// The lobby lives in this process or on a loopback socket instead of on Steam's servers,
        /// and its id is returned at once; LobbyEnter still waits for RunCallbacks.
        /// </summary>
        public SteamID CreateLobby(ELobbyType lobbyType, ushort port)
        {
            this.Leave();
            SteamLobby lobby = new SteamLobby { Type = lobbyType, Owner = (ulong)this.client.User.SteamID };
            if (lobbyType == ELobbyType.Local)
            {
                lobby.ID = (ulong)this.client.NewID(0x0187000000000000UL);
            }
            else
            {
                this.client.Link = LoopbackLink.Listen(this.client, port);
                lobby.ID = (ulong)SteamMatchMaking.LobbyAtPort((ushort)this.client.Link.Port);
            }

            lobby.AddMember(lobby.Owner);
            this.Lobby = lobby;
            this.client.Post(() => this.OnLobbyEnter(lobby.ID));
            return new SteamID(lobby.ID);
        }

        /// <summary>Connects to the lobby's owner; LobbyEnter follows once the owner sent the lobby.</summary>
        public bool JoinLobby(SteamID steamIDLobby)
        {
            this.Leave();
            // Only network lobby ids can be joined here: a Local lobby or any other id fails with
            // no callback.
            if (((ulong)steamIDLobby & 0xFFFFFFFFFFFF0000UL) != SteamMatchMaking.NetworkLobbyPrefix)
            {
                return false;
            }

            try
            {
                this.client.Link = LoopbackLink.Connect(this.client, (ushort)((ulong)steamIDLobby & 0xFFFFUL));
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                // A refused connection is reported as entering lobby Zero.
                this.client.Post(() => this.OnLobbyEnter(0UL));
                return false;
            }
        }

        public void LeaveLobby(SteamID steamIDLobby)
        {
            if (this.Lobby != null && this.Lobby.ID == (ulong)steamIDLobby)
            {
                this.Leave();
            }
        }

        public SteamID GetLobbyOwner(SteamID steamIDLobby)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            return new SteamID(lobby != null ? lobby.Owner : 0UL);
        }

        public int GetNumLobbyMembers(SteamID steamIDLobby)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            return lobby != null ? lobby.Members.Count : 0;
        }

        public SteamID GetLobbyMemberByIndex(SteamID steamIDLobby, int index)
        {
            return new SteamID(this.Find(steamIDLobby).Members[index]);
        }

        /// <summary>
        /// Only the current lobby is known here, while Steam also gives the data of lobbies found
        /// by a lobby search.
        /// </summary>
        public string GetLobbyData(SteamID steamIDLobby, string key)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            string value;
            return lobby != null && lobby.Data.TryGetValue(key, out value) ? value : string.Empty;
        }

        public int GetLobbyDataCount(SteamID steamIDLobby)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            return lobby != null ? lobby.Data.Count : 0;
        }

        public bool GetLobbyDataByIndex(SteamID steamIDLobby, int index, out string key, out string value)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            key = null;
            value = null;
            if (lobby == null || index < 0 || index >= lobby.Data.Count)
            {
                return false;
            }

            KeyValuePair<string, string> pair = System.Linq.Enumerable.ElementAt(lobby.Data, index);
            key = pair.Key;
            value = pair.Value;
            return true;
        }

        /// <summary>Only the owner writes lobby data.</summary>
        public bool SetLobbyData(SteamID steamIDLobby, string key, string value)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            if (lobby == null || lobby.Owner != (ulong)this.client.User.SteamID)
            {
                return false;
            }

            this.ApplyLobbyData(key, value);
            if (this.client.Link != null)
            {
                this.client.Link.Broadcast(LoopbackLink.LobbyDataFrame(key, value), null);
            }

            return true;
        }

        public string GetLobbyMemberData(SteamID steamIDLobby, SteamID steamIDMember, string key)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            Dictionary<string, string> data;
            string value;
            if (lobby != null && lobby.MemberData.TryGetValue((ulong)steamIDMember, out data) && data.TryGetValue(key, out value))
            {
                return value;
            }

            return string.Empty;
        }

        public void SetLobbyMemberData(SteamID steamIDLobby, string key, string value)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            if (lobby == null)
            {
                return;
            }

            ulong member = (ulong)this.client.User.SteamID;
            this.ApplyMemberData(member, key, value);
            if (this.client.Link != null)
            {
                this.client.Link.Broadcast(LoopbackLink.MemberDataFrame(member, key, value), null);
            }
        }

        /// <summary>
        /// ip and port are ignored, and only the game server's id is kept and sent to the members.
        /// </summary>
        public void SetLobbyGameServer(SteamID steamIDLobby, uint ip, ushort port, SteamID steamIDGameServer)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            if (lobby == null || lobby.Owner != (ulong)this.client.User.SteamID)
            {
                return;
            }

            this.ApplyGameServer((ulong)steamIDGameServer);
            if (this.client.Link != null)
            {
                this.client.Link.Broadcast(LoopbackLink.GameServerFrame((ulong)steamIDGameServer), null);
            }
        }

        public bool GetLobbyGameServer(SteamID steamIDLobby, out SteamID steamIDGameServer)
        {
            SteamLobby lobby = this.Find(steamIDLobby);
            steamIDGameServer = new SteamID(lobby != null ? lobby.GameServer : 0UL);
            return steamIDGameServer.IsValid;
        }

        internal void ApplyLobbyData(string key, string value)
        {
            SteamLobby lobby = this.Lobby;
            lobby.Data[key] = value;
            this.client.Post(() => this.OnLobbyDataUpdate(lobby.ID, lobby.ID));
        }

        internal void ApplyMemberData(ulong member, string key, string value)
        {
            SteamLobby lobby = this.Lobby;
            lobby.SetMemberData(member, key, value);
            this.client.Post(() => this.OnLobbyDataUpdate(lobby.ID, member));
        }

        internal void ApplyGameServer(ulong steamIDGameServer)
        {
            SteamLobby lobby = this.Lobby;
            lobby.GameServer = steamIDGameServer;
            this.client.Post(() => this.OnLobbyDataUpdate(lobby.ID, lobby.ID));
        }

        internal void ApplyMember(ulong member, bool entered)
        {
            SteamLobby lobby = this.Lobby;
            if (entered)
            {
                lobby.AddMember(member);
            }
            else
            {
                lobby.RemoveMember(member);
            }

            this.client.Post(() => this.OnLobbyChatUpdate(lobby.ID, member));
        }

        internal void Enter(SteamLobby lobby, byte[] key)
        {
            this.Lobby = lobby;
            this.client.Key = key;
            this.client.Post(() => this.OnLobbyEnter(lobby.ID));
        }

        internal void Leave()
        {
            if (this.client.Link != null)
            {
                this.client.Link.Dispose();
                this.client.Link = null;
            }

            this.Lobby = null;
        }

        private SteamLobby Find(SteamID steamIDLobby)
        {
            return this.Lobby != null && this.Lobby.ID == (ulong)steamIDLobby ? this.Lobby : null;
        }

        private void OnLobbyEnter(ulong lobby)
        {
            if (this.LobbyEnter != null)
            {
                this.LobbyEnter(new SteamID(lobby));
            }
        }

        private void OnLobbyDataUpdate(ulong lobby, ulong member)
        {
            if (this.LobbyDataUpdate != null)
            {
                this.LobbyDataUpdate(new SteamID(lobby), new SteamID(member));
            }
        }

        private void OnLobbyChatUpdate(ulong lobby, ulong member)
        {
            if (this.LobbyChatUpdate != null)
            {
                this.LobbyChatUpdate(new SteamID(lobby), new SteamID(member));
            }
        }
    }
}
