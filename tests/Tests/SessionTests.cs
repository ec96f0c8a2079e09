/*
 * Tests the session and Steam layers at four points. Lobby and member data go through an opened
 * session to its change events. Messages travel between a client and a game-server message box in
 * the same process. Two SteamClient instances share a lobby and a P2P packet. Auth tickets are
 * checked by an initialised game server. The Steam-client tests wait through Pump, which runs the
 * callbacks of each given client until a condition holds or five seconds pass. Tests that use the
 * engine reset it before and after.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class SessionTests
    {
        [Fact]
        public void LobbyAndMemberDataReachTheirChangeEvents()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(5);
            ISessionService service = Services.GetService<ISessionService>();
            service.OpenSession(SessionMode.SinglePlayer);
            Cyrotor.Unity.Session.Session session = service.Session;
            List<string> lobbyData = new List<string>();
            List<SteamID> members = new List<SteamID>();
            // Handlers are attached before the two frames run, so no change raised while the
            // session opens is missed.
            session.LobbyDataChange += (sender, e) => lobbyData.Add(e.Key + "=" + e.Data);
            session.LobbyMemberDataChange += (sender, e) => members.Add(e.SteamIDMember);
            EngineLoop.Run(2);

            Assert.True(session.IsOpened);
            Assert.True(session.IsHosting);
            session.SetLobbyData("Empire0", "AI");
            // No member is given here; the assertion on members shows that the local user's own
            // entry is the one changed.
            session.SetLobbyMemberData("Slot", 0);
            EngineLoop.Run(2);

            Assert.Contains("Empire0=AI", lobbyData);
            Assert.Equal(new[] { session.SteamIDUser }, members.ToArray());
            // One value comes back per lobby member; only the host is in the lobby, so the result
            // is the single 0.
            Assert.Equal(new[] { 0 }, session.GetLobbyMemberDataOfEveryone<int>("Slot", -1));
            // A key the member never set yields the supplied default of -1.
            Assert.Equal(-1, session.GetLobbyMemberData<int>(session.SteamIDUser, "Missing", -1));
            EngineLoop.Reset();
        }

        [Fact]
        public void TheClientsMessageBoxReachesTheGameServersInTheProcessAndBack()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(5);
            // The client box sits on the user networking and the server box on the game-server
            // networking; the assertions show that a message sent on one side is read only on the
            // other.
            MessageBox client = new MessageBox(SteamAPI.SteamNetworking);
            MessageBox server = new MessageBox(SteamAPI.SteamGameServerNetworking);
            SteamID user = SteamAPI.SteamUser.SteamID;
            Message message = new GameClientAuthTicketMessage(new byte[] { 1, 2, 3 }, 3u);
            client.SendMessage(ref message, user);
            // One frame lets the in-process link deliver before either box is polled.
            EngineLoop.Run(1);

            IMessage received = null;
            SteamID from = SteamID.Zero;
            Assert.False(client.TryReceiveMessage(ref received, ref from));
            Assert.True(server.TryReceiveMessage(ref received, ref from));
            Assert.Equal(user, from);
            // The ticket bytes survive the round trip unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, ((GameClientAuthTicketMessage)received).Ticket);

            // The reply goes to the sender id filled in by the first receive.
            message = new GameServerAuthTicketResponseMessage(EAuthSessionResponse.k_EAuthSessionResponseOK);
            server.SendMessage(ref message, from);
            EngineLoop.Run(1);
            Assert.False(server.TryReceiveMessage(ref received, ref from));
            Assert.True(client.TryReceiveMessage(ref received, ref from));
            Assert.IsType<GameServerAuthTicketResponseMessage>(received);
            client.Dispose();
            server.Dispose();
            EngineLoop.Reset();
        }

        [Fact]
        public void TwoSteamUsersShareALobbyAndAP2PMessageOverTheLoopbackSocket()
        {
            // Two independent clients, each disposed by its using block, act as lobby owner and
            // joiner.
            using (SteamClient host = new SteamClient())
            using (SteamClient member = new SteamClient())
            {
                SteamID lobby = host.MatchMaking.CreateLobby(ELobbyType.Private, 0);
                SteamID entered = SteamID.Zero;
                // entered stays SteamID.Zero, which is not valid, until the join callback arrives;
                // Pump waits for it.
                member.MatchMaking.LobbyEnter += id => entered = id;
                Assert.True(member.MatchMaking.JoinLobby(lobby));
                SessionTests.Pump(() => entered.IsValid, host, member);
                Assert.Equal(lobby, entered);
                // The host now counts two members: itself and the joiner.
                Assert.Equal(2, host.MatchMaking.GetNumLobbyMembers(lobby));

                // The host stores the member's numeric Steam id as a decimal string under Empire1.
                host.MatchMaking.SetLobbyData(lobby, "Empire1", ((ulong)member.User.SteamID).ToString());
                member.MatchMaking.SetLobbyMemberData(lobby, "Ready", "True");
                // Lobby data written by the member, who did not create the lobby, is refused with
                // false.
                Assert.False(member.MatchMaking.SetLobbyData(lobby, "Empire0", "AI"));
                // An empty string means the key has not yet reached the other client, so this
                // waits until both writes are visible across the link.
                SessionTests.Pump(() => member.MatchMaking.GetLobbyData(lobby, "Empire1") != string.Empty && host.MatchMaking.GetLobbyMemberData(lobby, member.User.SteamID, "Ready") == "True", host, member);

                byte[] bytes = new TimeSynchronizationMessage(12.5, 40.0).ToBytes();
                // Channel 3 is used for the send here and for the read below; a read on another
                // channel would not see the packet.
                Assert.True(host.Networking.SendP2PPacket(member.User.SteamID, bytes, (uint)bytes.Length, 3));
                byte[] data = null;
                SteamID from = SteamID.Zero;
                // ReadP2PPacket returns false until the packet arrives, so Pump keeps calling it.
                SessionTests.Pump(() => member.Networking.ReadP2PPacket(out data, out from, 3), host, member);
                TimeSynchronizationMessage message = (TimeSynchronizationMessage)Message.FromBytes(data);
                Assert.Equal(host.User.SteamID, from);
                // The 40.0 passed as the second constructor argument is read back as OwnerTime
                // after the byte round trip.
                Assert.Equal(40.0, message.OwnerTime);
            }
        }

        [Fact]
        public void TheGameServerRefusesATicketThatItsLobbyDidNotIssue()
        {
            EngineLoop.Reset();
            SteamAPI.Init();
            try
            {
                using (SteamClient member = new SteamClient())
                using (SteamClient stranger = new SteamClient())
                {
                    // The lobby is made by the process-wide API, and SteamAPI.Client is pumped as
                    // its host.
                    SteamID lobby = SteamAPI.SteamMatchMaking.CreateLobby(ELobbyType.Private, 0);
                    member.MatchMaking.JoinLobby(lobby);
                    SessionTests.Pump(() => member.MatchMaking.CurrentLobby.IsValid, SteamAPI.Client, member);
                    // The server must start in authentication-and-secure mode before
                    // BeginAuthSession is called.
                    Assert.True(SteamGameServer.Init(0u, 0, 0, 0, EServerMode.eServerModeAuthenticationAndSecure, "1.0"));

                    byte[] ticket = new byte[1024];
                    uint length;
                    // Each ticket is written into a 1024-byte buffer; only the first length bytes
                    // are passed on.
                    member.User.GetAuthSessionTicket(ticket, ticket.Length, out length);
                    byte[] foreign = new byte[1024];
                    uint foreignLength;
                    stranger.User.GetAuthSessionTicket(foreign, foreign.Length, out foreignLength);

                    // A ticket is accepted only with the id of the user who made it and who is in
                    // the lobby.
                    Assert.Equal(EAuthSessionResponse.k_EAuthSessionResponseOK, SteamAPI.SteamGameServer.BeginAuthSession(ticket, length, member.User.SteamID));
                    // The member's ticket presented under the stranger's id is rejected.
                    Assert.Equal(EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid, SteamAPI.SteamGameServer.BeginAuthSession(ticket, length, stranger.User.SteamID));
                    // The stranger's own ticket is rejected as well; the stranger never joined the
                    // lobby.
                    Assert.Equal(EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid, SteamAPI.SteamGameServer.BeginAuthSession(foreign, foreignLength, stranger.User.SteamID));
                    // Flipping a single bit at byte 20 is enough to make the member's ticket
                    // invalid.
                    ticket[20] ^= 1;
                    Assert.Equal(EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid, SteamAPI.SteamGameServer.BeginAuthSession(ticket, length, member.User.SteamID));
                }
            }
            finally
            {
                // The game server is shut down before the client API, then the engine is reset,
                // even when an assertion failed.
                SteamGameServer.Shutdown();
                SteamAPI.Shutdown();
                EngineLoop.Reset();
            }
        }

        /// <summary>
        /// Polls done, running every client's callbacks between checks and sleeping 5 ms each
        /// round; after five seconds it fails the test instead of hanging.
        /// </summary>
        private static void Pump(Func<bool> done, params SteamClient[] clients)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(5);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < limit, "The loopback link did not deliver in time.");
                foreach (SteamClient client in clients)
                {
                    client.RunCallbacks();
                }

                System.Threading.Thread.Sleep(5);
            }
        }
    }
}
