// Stand-in for the menu screens that the code does not hold: the Player's --new-game, --ai, --load, --host and --join
// options open or join a session through the session service and write the lobby data that the code reads, as the lobby
// screen would: "Empire{i}" slots (a user's Steam id, or "AI"), "Faction{i}" (an encoded faction of the database),
// "NumberOfMajorFactions"; then the local player is made ready, and the code's own session states go on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The menu's part: opens (or joins) the session once the runtime is in its first (out-game) state, fills the slots as host,
    /// and readies the local player (the host once every human slot has its member).
    /// </summary>
    public class LobbyOptions : MonoBehaviour
    {
        public const int NumberOfMajorFactions = 2;

        private Cyrotor.Unity.Session.Session session;

        private bool ready;

        public bool AllAI { get; set; }

        public bool Host { get; set; }

        public bool Join { get; set; }

        /// <summary>
        /// A save to start from (--load): it is made the current save through the game's serialization service before
        /// the session opens, as the load screen would, so that the game is loaded from it.
        /// </summary>
        public string GameSaveFileName { get; set; }

        /// <summary>
        /// The slots' factions: the first standard factions of the Faction database, encoded as the lobby holds them
        /// (the game's Faction type is loaded by name, as the code loads its own types).
        /// </summary>
        public static List<string> EncodeFactions(int count)
        {
            Type factionType = Type.GetType("Faction, Assembly-CSharp", true);
            object database = typeof(Databases).GetMethod("GetDatabase").MakeGenericMethod(factionType).Invoke(null, new object[] { false });
            MethodInfo encode = factionType.GetMethod("Encode", BindingFlags.Public | BindingFlags.Static);
            List<string> factions = new List<string>();
            foreach (object faction in (IEnumerable)database ?? new object[0])
            {
                if (factions.Count < count && (bool)factionType.GetProperty("IsStandard").GetValue(faction) && !(bool)factionType.GetProperty("IsHidden").GetValue(faction))
                {
                    factions.Add((string)encode.Invoke(null, new object[] { faction }));
                }
            }

            if (factions.Count < count)
            {
                throw new InvalidOperationException(string.Format("The Faction database holds {0} standard factions; the lobby needs {1}.", factions.Count, count));
            }

            return factions;
        }

        private void Update()
        {
            if (this.session == null)
            {
                // The menus are the out-game state's: the session opens once the runtime is in it (its start closes any).
                ISessionService service = Services.GetService<ISessionService>();
                Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
                if (service == null || runtimeService == null || runtimeService.Runtime.FiniteStateMachine.CurrentState == null)
                {
                    return;
                }

                if (this.GameSaveFileName != null)
                {
                    IService serialization = Services.GetService(Type.GetType("IGameSerializationService, Assembly-CSharp", true));
                    if (serialization == null)
                    {
                        return;
                    }

                    object[] arguments = { this.GameSaveFileName, null, true };
                    if (!(bool)serialization.GetType().GetMethod("TryExtractGameSaveDescriptorFromFile").Invoke(serialization, arguments))
                    {
                        throw new InvalidOperationException(string.Format("{0} is no game save.", this.GameSaveFileName));
                    }
                }

                if (this.Join)
                {
                    service.JoinSession(SteamMatchMaking.LobbyAtPort(Cyrotor.Unity.Runtime.Runtime.GamePort));
                }
                else
                {
                    service.OpenSession(this.Host ? SessionMode.Private : SessionMode.SinglePlayer);
                }

                this.session = service.Session;
                this.session.SessionChange += this.Session_SessionChange;
                this.session.LobbyChatUpdate += this.Session_LobbyChatUpdate;
                return;
            }

            if (this.session.IsOpened && !this.ready && this.AllSlotsFilled())
            {
                this.ready = true;
                this.session.LocalPlayerReady = true;
            }
        }

        private bool AllSlotsFilled()
        {
            if (!this.session.IsHosting)
            {
                return true;
            }

            for (int index = 0; index < LobbyOptions.NumberOfMajorFactions; index++)
            {
                if (string.IsNullOrEmpty(this.session.GetLobbyData<string>(string.Format("Empire{0}", index), null)))
                {
                    return false;
                }
            }

            return true;
        }

        private void Session_SessionChange(object sender, SessionChangeEventArgs e)
        {
            if (e.Action != SessionChangeAction.Opened || !this.session.IsHosting)
            {
                return;
            }

            List<string> factions = LobbyOptions.EncodeFactions(LobbyOptions.NumberOfMajorFactions);
            this.session.SetLobbyData("NumberOfMajorFactions", LobbyOptions.NumberOfMajorFactions);
            for (int index = 0; index < LobbyOptions.NumberOfMajorFactions; index++)
            {
                this.session.SetLobbyData(string.Format("Faction{0}", index), factions[index]);
            }

            // Empire 0 is the host's unless every empire is AI; in a network session empire 1 waits for the joining
            // member; the other slots are AI.
            this.session.SetLobbyData("Empire0", this.AllAI ? "AI" : ((ulong)this.session.SteamIDUser).ToString());
            for (int index = 1; index < LobbyOptions.NumberOfMajorFactions; index++)
            {
                if (this.AllAI || !this.Host || index > 1)
                {
                    this.session.SetLobbyData(string.Format("Empire{0}", index), "AI");
                }
            }
        }

        private void Session_LobbyChatUpdate(object sender, LobbyChatUpdateEventArgs e)
        {
            if (e.Entered && this.session.IsHosting && string.IsNullOrEmpty(this.session.GetLobbyData<string>("Empire1", null)))
            {
                this.session.SetLobbyData("Empire1", ((ulong)e.SteamIDMember).ToString());
            }
        }
    }
}
