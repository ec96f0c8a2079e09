// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): the process's one Steam user. No Steam client
// runs here: lobbies, P2P messages and auth tickets stay in the process, or go over a loopback socket to the
// other Player processes of this machine (see SteamClient).
namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// The entry point: Init makes the process's local user; RunCallbacks delivers what arrived since the last call.
    /// </summary>
    public static class SteamAPI
    {
        public static SteamClient Client { get; private set; }

        public static bool IsSteamRunning
        {
            get
            {
                return SteamAPI.Client != null;
            }
        }

        public static SteamUser SteamUser
        {
            get
            {
                return SteamAPI.Client != null ? SteamAPI.Client.User : null;
            }
        }

        public static SteamMatchMaking SteamMatchMaking
        {
            get
            {
                return SteamAPI.Client != null ? SteamAPI.Client.MatchMaking : null;
            }
        }

        public static SteamNetworking SteamNetworking
        {
            get
            {
                return SteamAPI.Client != null ? SteamAPI.Client.Networking : null;
            }
        }

        public static SteamNetworking SteamGameServerNetworking
        {
            get
            {
                return SteamAPI.Client != null ? SteamAPI.Client.GameServerNetworking : null;
            }
        }

        public static SteamGameServer SteamGameServer
        {
            get
            {
                return SteamAPI.Client != null ? SteamAPI.Client.GameServer : null;
            }
        }

        public static bool Init()
        {
            if (SteamAPI.Client == null)
            {
                SteamAPI.Client = new SteamClient();
            }

            return true;
        }

        public static void RunCallbacks()
        {
            if (SteamAPI.Client != null)
            {
                SteamAPI.Client.RunCallbacks();
            }
        }

        public static void Shutdown()
        {
            if (SteamAPI.Client != null)
            {
                SteamAPI.Client.Dispose();
                SteamAPI.Client = null;
            }
        }
    }
}
