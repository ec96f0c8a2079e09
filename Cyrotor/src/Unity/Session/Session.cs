/*
 * Wraps the local user's Steam lobby. Open or Join asks Steam for a lobby and raises Opening;
 * IsOpened stays false until the LobbyEnter callback arrives. That callback decides between host
 * and member, settles the session mode through lobby data, raises Opened and reports the current
 * lobby data. Later Steam callbacks for this lobby become LobbyDataChange, LobbyMemberDataChange
 * and LobbyChatUpdate events. Values travel as invariant-culture text and Convert turns them back
 * into typed values. Dispose raises Release, calls Releasing, unsubscribes and leaves the lobby.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;

namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// A session: the local user in a Steam lobby (one in the process for a single-player session, one over the
    /// network otherwise), with the lobby data that the owner writes and the member data that each member writes,
    /// as text. Changes come back as events once Steam reports them.
    /// </summary>
    public class Session : IDisposable
    {
        /// <summary>
        /// The host writes the session mode under this key on entering, and joiners read it back in
        /// the same callback.
        /// </summary>
        public const string SessionModeKey = "_SessionMode";

        /// <summary>
        /// Set to null by Dispose; a non-null value is what lets Dispose run its body, and only
        /// once.
        /// </summary>
        private SteamMatchMaking steamMatchMaking;

        private ITimeSynchronizationService timeSynchronizationService;

        /// <summary>
        /// The last text seen for each lobby data key; OnLobbyDataChanged compares against it so
        /// that unchanged entries raise no event.
        /// </summary>
        private readonly Dictionary<string, string> lobbyData = new Dictionary<string, string>();

        public Session()
        {
            this.steamMatchMaking = SteamAPI.SteamMatchMaking;
            this.timeSynchronizationService = Services.GetService<ITimeSynchronizationService>();
            this.steamMatchMaking.LobbyEnter += this.SteamMatchMaking_LobbyEnter;
            this.steamMatchMaking.LobbyDataUpdate += this.SteamMatchMaking_LobbyDataUpdate;
            this.steamMatchMaking.LobbyChatUpdate += this.SteamMatchMaking_LobbyChatUpdate;
        }

        public event EventHandler<SessionChangeEventArgs> SessionChange;

        public event EventHandler<LobbyDataChangeEventArgs> LobbyDataChange;

        public event EventHandler<LobbyMemberDataChangeEventArgs> LobbyMemberDataChange;

        public event EventHandler<LobbyChatUpdateEventArgs> LobbyChatUpdate;

        public SessionMode SessionMode { get; private set; }

        public bool IsOpened { get; private set; }

        public SteamID SteamIDUser
        {
            get
            {
                return SteamAPI.SteamUser.SteamID;
            }
        }

        public SteamID SteamIDLobby { get; private set; }

        /// <summary>The game server bound to the lobby, Zero until the owner binds one.</summary>
        public SteamID SteamIDServer
        {
            get
            {
                SteamID steamIDServer;
                this.steamMatchMaking.GetLobbyGameServer(this.SteamIDLobby, out steamIDServer);
                return steamIDServer;
            }
        }

        public bool IsHosting
        {
            get
            {
                // False before LobbyEnter succeeds, whoever owns the lobby.
                return this.IsOpened && this.steamMatchMaking.GetLobbyOwner(this.SteamIDLobby) == this.SteamIDUser;
            }
        }

        /// <summary>Seconds on the clock that the lobby's members share.</summary>
        public double Time
        {
            get
            {
                return this.timeSynchronizationService.Time;
            }
        }

        /// <summary>
        /// Whether the local player has said it is ready; the lobby state that follows publishes it to the members.
        /// </summary>
        public bool LocalPlayerReady { get; set; }

        public IEnumerable<SteamID> Members
        {
            get
            {
                // Enumeration is lazy: the count is read when enumeration starts, and each member
                // is fetched as it is yielded.
                int count = this.steamMatchMaking.GetNumLobbyMembers(this.SteamIDLobby);
                for (int index = 0; index < count; index++)
                {
                    yield return this.steamMatchMaking.GetLobbyMemberByIndex(this.SteamIDLobby, index);
                }
            }
        }

        /// <summary>
        /// Makes the lobby: in the process for a single-player session, else on the loopback port that the
        /// runtime's setting Runtime/GamePort gives (0: any free port).
        /// </summary>
        public virtual void Open(SessionMode sessionMode)
        {
            this.SessionMode = sessionMode;
            this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opening, this));
            // SinglePlayer maps to Local, Public to Public, Protected to FriendsOnly, and any
            // other mode to Private.
            ELobbyType lobbyType = sessionMode == SessionMode.SinglePlayer ? ELobbyType.Local : sessionMode == SessionMode.Public ? ELobbyType.Public : sessionMode == SessionMode.Protected ? ELobbyType.FriendsOnly : ELobbyType.Private;
            this.SteamIDLobby = this.steamMatchMaking.CreateLobby(lobbyType, Cyrotor.Unity.Runtime.Runtime.GamePort);
        }

        /// <summary>
        /// Joins a network lobby; the session's mode is the one its owner wrote.
        /// </summary>
        public virtual void Join(SteamID steamIDLobby)
        {
            // A placeholder until LobbyEnter reads the owner's mode; it is also the default if the
            // owner wrote none.
            this.SessionMode = SessionMode.Private;
            this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opening, this));
            if (!this.steamMatchMaking.JoinLobby(steamIDLobby))
            {
                Diagnostics.Diagnostics.LogError("[Session] The lobby {0} cannot be joined.", steamIDLobby);
            }
        }

        public virtual void Update()
        {
        }

        public T GetLobbyData<T>(string key, T defaultValue = default(T))
        {
            return Session.Convert<T>(this.steamMatchMaking.GetLobbyData(this.SteamIDLobby, key), defaultValue);
        }

        /// <summary>Only the lobby's owner writes lobby data.</summary>
        public void SetLobbyData(string key, object data)
        {
            // Invariant culture keeps the text readable on any locale: 0.5 is written as "0.5", an
            // enum as its name such as "Protected", and null as an empty string, which reads back
            // as the default value.
            this.steamMatchMaking.SetLobbyData(this.SteamIDLobby, key, System.Convert.ToString(data, CultureInfo.InvariantCulture));
        }

        public T GetLobbyMemberData<T>(SteamID steamIDMember, string key, T defaultValue = default(T))
        {
            return Session.Convert<T>(this.steamMatchMaking.GetLobbyMemberData(this.SteamIDLobby, steamIDMember, key), defaultValue);
        }

        public void SetLobbyMemberData(string key, object data)
        {
            // The member data is written for the local user; steamMatchMaking receives no member
            // id.
            this.steamMatchMaking.SetLobbyMemberData(this.SteamIDLobby, key, System.Convert.ToString(data, CultureInfo.InvariantCulture));
        }

        /// <summary>The member data of every member of the lobby, in member order.</summary>
        public T[] GetLobbyMemberDataOfEveryone<T>(string key, T defaultValue = default(T))
        {
            List<T> values = new List<T>();
            foreach (SteamID steamIDMember in this.Members)
            {
                // A member with no entry under the key contributes defaultValue, so the array
                // length always equals the member count at enumeration time.
                values.Add(this.GetLobbyMemberData<T>(steamIDMember, key, defaultValue));
            }

            return values.ToArray();
        }

        /// <summary>A chat line for the local user only (the lobby's members do not see it).</summary>
        public void SendLocalChatMessage(string message)
        {
            Diagnostics.Diagnostics.Log("[Session] {0}", message);
        }

        public void Dispose()
        {
            if (this.steamMatchMaking != null)
            {
                this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Release, this));
                // Releasing runs before unsubscribing and leaving the lobby, so an override can
                // still read or write lobby data.
                this.Releasing();
                this.steamMatchMaking.LobbyEnter -= this.SteamMatchMaking_LobbyEnter;
                this.steamMatchMaking.LobbyDataUpdate -= this.SteamMatchMaking_LobbyDataUpdate;
                this.steamMatchMaking.LobbyChatUpdate -= this.SteamMatchMaking_LobbyChatUpdate;
                this.steamMatchMaking.LeaveLobby(this.SteamIDLobby);
                this.steamMatchMaking = null;
                this.IsOpened = false;
            }
        }

        protected virtual void Releasing()
        {
        }

        protected virtual void OnSessionChange(SessionChangeEventArgs e)
        {
            Diagnostics.Diagnostics.Log("[Session] {0} ({1}).", e.Action, this.SessionMode);
            if (this.SessionChange != null)
            {
                this.SessionChange(this, e);
            }
        }

        private static T Convert<T>(string text, T defaultValue)
        {
            // Null and empty text both give the default, and so does a value that was set from
            // null.
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }

            if (typeof(T).IsEnum)
            {
                // Enum values are parsed by name, matching what SetLobbyData writes, so "Public"
                // becomes SessionMode.Public. An unknown name makes Enum.Parse throw.
                return (T)Enum.Parse(typeof(T), text);
            }

            // Other types are parsed with invariant culture, so "1.5" becomes 1.5 as a double.
            // Text that does not parse makes ChangeType throw.
            return (T)System.Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        private void SteamMatchMaking_LobbyEnter(SteamID steamIDLobby)
        {
            // On an invalid id the session stays unopened and no Opened event is raised.
            if (!steamIDLobby.IsValid)
            {
                Diagnostics.Diagnostics.LogError("[Session] The lobby could not be entered.");
                return;
            }

            // Replaces the id that Open got from CreateLobby, and sets it for the first time after
            // Join.
            this.SteamIDLobby = steamIDLobby;
            this.IsOpened = true;
            if (this.IsHosting)
            {
                this.SetLobbyData(Session.SessionModeKey, this.SessionMode);
            }
            else
            {
                this.SessionMode = this.GetLobbyData<SessionMode>(Session.SessionModeKey, this.SessionMode);
            }

            // Opened is raised before the data report, so its handlers run before the first
            // LobbyDataChange events. Because lobbyData starts empty, that first report raises an
            // event for every entry present.
            this.OnSessionChange(new SessionChangeEventArgs(SessionChangeAction.Opened, this));
            this.OnLobbyDataChanged();
        }

        private void SteamMatchMaking_LobbyDataUpdate(SteamID steamIDLobby, SteamID steamIDMember)
        {
            if (!this.IsOpened || steamIDLobby != this.SteamIDLobby)
            {
                return;
            }

            // Steam passes the lobby's own id as the member when the lobby-wide data changed,
            // rather than one member's data.
            if (steamIDMember == steamIDLobby)
            {
                this.OnLobbyDataChanged();
                return;
            }

            if (this.LobbyMemberDataChange != null)
            {
                this.LobbyMemberDataChange(this, new LobbyMemberDataChangeEventArgs(steamIDMember));
            }
        }

        private void SteamMatchMaking_LobbyChatUpdate(SteamID steamIDLobby, SteamID steamIDMember)
        {
            if (this.IsOpened && steamIDLobby == this.SteamIDLobby && this.LobbyChatUpdate != null)
            {
                // Entered is derived from current membership: a member found in the list has
                // entered, and one missing from it has left.
                this.LobbyChatUpdate(this, new LobbyChatUpdateEventArgs(steamIDMember, this.IsMember(steamIDMember)));
            }
        }

        private bool IsMember(SteamID steamIDMember)
        {
            foreach (SteamID member in this.Members)
            {
                if (member == steamIDMember)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Raises LobbyDataChange for each entry whose text differs from the last one seen.</summary>
        private void OnLobbyDataChanged()
        {
            int count = this.steamMatchMaking.GetLobbyDataCount(this.SteamIDLobby);
            for (int index = 0; index < count; index++)
            {
                string key;
                string value;
                string known;
                // An entry raises an event only if it can be read and its key is new or its text
                // differs. For example, if "map" goes from "a" to "b", one event fires, and a
                // later report that still has "b" fires none.
                if (this.steamMatchMaking.GetLobbyDataByIndex(this.SteamIDLobby, index, out key, out value) && (!this.lobbyData.TryGetValue(key, out known) || known != value))
                {
                    this.lobbyData[key] = value;
                    if (this.LobbyDataChange != null)
                    {
                        this.LobbyDataChange(this, new LobbyDataChangeEventArgs(key, value));
                    }
                }
            }
        }
    }
}
