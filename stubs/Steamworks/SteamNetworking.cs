// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): P2P packets, by channel, of the user or of its game
// server (two endpoints of the process). A packet to an id of this process (the user's, its game server's) goes to
// the process's other endpoint; any other goes over the loopback link.
using System.Collections.Concurrent;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// Reliable, ordered P2P packets of one endpoint.
    /// </summary>
    public class SteamNetworking
    {
        private readonly SteamClient client;

        private readonly ConcurrentDictionary<int, ConcurrentQueue<Packet>> inboxes = new ConcurrentDictionary<int, ConcurrentQueue<Packet>>();

        private readonly bool gameServer;

        internal SteamNetworking(SteamClient client, bool gameServer)
        {
            this.client = client;
            this.gameServer = gameServer;
        }

        private ulong SteamIDLocal
        {
            get
            {
                return this.gameServer && this.client.GameServer != null ? (ulong)this.client.GameServer.SteamID : (ulong)this.client.User.SteamID;
            }
        }

        public bool SendP2PPacket(SteamID steamIDRemote, byte[] data, uint length, int channel)
        {
            byte[] copy = new byte[length];
            System.Array.Copy(data, copy, (int)length);
            if (this.client.Owns((ulong)steamIDRemote))
            {
                (this.gameServer ? this.client.Networking : this.client.GameServerNetworking).Deliver(this.SteamIDLocal, channel, copy);
                return true;
            }

            return this.client.Link != null && this.client.Link.SendPacket(this.SteamIDLocal, (ulong)steamIDRemote, channel, copy);
        }

        public bool ReadP2PPacket(out byte[] data, out SteamID steamIDRemote, int channel)
        {
            Packet packet;
            ConcurrentQueue<Packet> inbox;
            if (this.inboxes.TryGetValue(channel, out inbox) && inbox.TryDequeue(out packet))
            {
                data = packet.Data;
                steamIDRemote = new SteamID(packet.From);
                return true;
            }

            data = null;
            steamIDRemote = SteamID.Zero;
            return false;
        }

        internal void Deliver(ulong from, int channel, byte[] data)
        {
            this.inboxes.GetOrAdd(channel, key => new ConcurrentQueue<Packet>()).Enqueue(new Packet { From = from, Data = data });
        }

        private struct Packet
        {
            public ulong From;

            public byte[] Data;
        }
    }
}
