// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): the game server's Steam side. It has its own id,
// which the process answers to on the loopback link, and it checks the users' auth tickets.
using System;
using System.Security.Cryptography;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// The game server of the process (SteamAPI.SteamGameServer once Init succeeded).
    /// </summary>
    public class SteamGameServer
    {
        private readonly SteamClient client;

        internal SteamGameServer(SteamClient client, EServerMode serverMode, ushort gamePort, string version)
        {
            this.client = client;
            this.ServerMode = serverMode;
            this.GamePort = gamePort;
            this.Version = version;
            this.SteamID = client.NewID(0x0190000000000000UL);
        }

        /// <summary>Raised by RunCallbacks once LogOnAnonymous is done.</summary>
        public static event EventHandler SteamServersConnected;

        public static event EventHandler SteamServerConnectFailure;

        public static event EventHandler SteamServersDisconnected;

        public SteamID SteamID { get; private set; }

        public EServerMode ServerMode { get; private set; }

        public ushort GamePort { get; private set; }

        public string Version { get; private set; }

        public string Product { get; private set; }

        public string ModDir { get; private set; }

        public bool Heartbeats { get; private set; }

        public bool LoggedOn { get; private set; }

        /// <summary>
        /// ip, steamPort and queryPort are ignored here, as no socket is opened; a second Init
        /// fails while a game server exists.
        /// </summary>
        public static bool Init(uint ip, ushort steamPort, ushort gamePort, ushort queryPort, EServerMode serverMode, string version)
        {
            SteamClient client = SteamAPI.Client;
            if (client == null || client.GameServer != null || serverMode == EServerMode.eServerModeInvalid)
            {
                return false;
            }

            client.GameServer = new SteamGameServer(client, serverMode, gamePort, version);
            client.AddOwnID(client.GameServer.SteamID);
            return true;
        }

        public static void Shutdown()
        {
            SteamClient client = SteamAPI.Client;
            if (client != null && client.GameServer != null)
            {
                SteamGameServer server = client.GameServer;
                client.GameServer = null;
                client.RemoveOwnID(server.SteamID);
                if (server.LoggedOn)
                {
                    client.Post(() => SteamGameServer.Raise(SteamGameServer.SteamServersDisconnected, server));
                }
            }
        }

        /// <summary>
        /// Product, mod dir and heartbeats are only stored here, while Steam passes them on to its
        /// servers.
        /// </summary>
        public void SetProduct(string product)
        {
            this.Product = product;
        }

        public void SetModDir(string modDir)
        {
            this.ModDir = modDir;
        }

        public void EnableHeartbeats(bool active)
        {
            this.Heartbeats = active;
        }

        /// <summary>
        /// No Steam server is reached: the result comes on the next RunCallbacks, and it is a
        /// failure only if Shutdown ran first.
        /// </summary>
        public void LogOnAnonymous()
        {
            this.client.Post(() =>
            {
                this.LoggedOn = this.client.GameServer == this;
                SteamGameServer.Raise(this.LoggedOn ? SteamGameServer.SteamServersConnected : SteamGameServer.SteamServerConnectFailure, this);
            });
        }

        /// <summary>
        /// Checks a ticket that the user steamID says is its own: it must be one that user's client made under
        /// the key this lobby shares.
        /// </summary>
        public EAuthSessionResponse BeginAuthSession(byte[] ticket, uint length, SteamID steamID)
        {
            if (ticket == null || length != SteamUser.TicketLength || ticket.Length < length)
            {
                return EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid;
            }

            if (BitConverter.ToUInt64(ticket, 0) != (ulong)steamID)
            {
                return EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid;
            }

            // The ticket is checked in the process against the shared key, with no call to Steam's
            // servers.
            byte[] mac = SteamUser.Sign(this.client.Key, ticket);
            if (!CryptographicOperations.FixedTimeEquals(mac, new ReadOnlySpan<byte>(ticket, 16, 32)))
            {
                return EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid;
            }

            return EAuthSessionResponse.k_EAuthSessionResponseOK;
        }

        private static void Raise(EventHandler handler, SteamGameServer server)
        {
            if (handler != null)
            {
                handler(server, EventArgs.Empty);
            }
        }
    }
}
