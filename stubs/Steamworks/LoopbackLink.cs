// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): the loopback socket between the lobby's owner and
// its members (127.0.0.1 only). Frames: length, kind, payload. The owner keeps the lobby: it answers a member's
// hello with the whole lobby, passes member data on to the others, and relays P2P packets to the member that
// owns the destination id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// The owner's listener and its member connections, or a member's connection to the owner.
    /// </summary>
    internal class LoopbackLink : IDisposable
    {
        /// <summary>
        /// Stands in for Steam's lobby and P2P transport, which real Steam carries over its own
        /// servers, with a TCP socket on 127.0.0.1. Here the lobby owner's process holds the lobby,
        /// lists members and relays packets for the others. Accepting and reading run on background
        /// threads. Each decoded frame becomes a call to the client's Post, so the client, not the
        /// socket threads, applies the matchmaking and networking changes. A member's Connect sends
        /// hello with its own ids. The owner answers through Welcome with the whole lobby, and each
        /// later change travels as one frame.
        /// </summary>
        private const byte Hello = 1, Lobby = 2, LobbyData = 3, MemberData = 4, Member = 5, GameServer = 6, Packet = 7, OwnID = 8;

        private readonly SteamClient client;

        private readonly List<Peer> peers = new List<Peer>();

        private TcpListener listener;

        private bool disposed;

        private LoopbackLink(SteamClient client)
        {
            this.client = client;
        }

        public int Port { get; private set; }

        private bool IsOwner
        {
            get
            {
                return this.listener != null;
            }
        }

        public static LoopbackLink Listen(SteamClient client, ushort port)
        {
            LoopbackLink link = new LoopbackLink(client);
            link.listener = new TcpListener(IPAddress.Loopback, port);
            link.listener.Start();
            link.Port = ((IPEndPoint)link.listener.LocalEndpoint).Port;
            new Thread(link.Accept) { IsBackground = true, Name = "Steam loopback listener" }.Start();
            return link;
        }

        public static LoopbackLink Connect(SteamClient client, ushort port)
        {
            LoopbackLink link = new LoopbackLink(client);
            TcpClient tcp = new TcpClient();
            tcp.NoDelay = true;
            tcp.Connect(IPAddress.Loopback, port);
            link.Port = port;
            Peer peer = link.Add(tcp);
            link.Send(peer, LoopbackLink.Frame(LoopbackLink.Hello, writer => LoopbackLink.WriteIDs(writer, client.OwnIDs())));
            return link;
        }

        public static byte[] LobbyDataFrame(string key, string value)
        {
            return LoopbackLink.Frame(LoopbackLink.LobbyData, writer => { writer.Write(key); writer.Write(value ?? string.Empty); });
        }

        public static byte[] MemberDataFrame(ulong member, string key, string value)
        {
            return LoopbackLink.Frame(LoopbackLink.MemberData, writer => { writer.Write(member); writer.Write(key); writer.Write(value ?? string.Empty); });
        }

        public static byte[] GameServerFrame(ulong steamIDGameServer)
        {
            return LoopbackLink.Frame(LoopbackLink.GameServer, writer => writer.Write(steamIDGameServer));
        }

        public void Broadcast(byte[] frame, Peer except)
        {
            foreach (Peer peer in this.Peers())
            {
                if (peer != except)
                {
                    this.Send(peer, frame);
                }
            }
        }

        public void Announce(ulong steamID)
        {
            if (!this.IsOwner)
            {
                this.Broadcast(LoopbackLink.Frame(LoopbackLink.OwnID, writer => writer.Write(steamID)), null);
            }
        }

        public bool SendPacket(ulong from, ulong to, int channel, byte[] data)
        {
            // Unlike Steam, where P2P packets go to the target user through Steam's network, a
            // member here hands every packet to its one peer, the owner. The owner picks the peer
            // whose announced ids hold the destination, and drops the packet when no peer has it.
            Peer peer = this.IsOwner ? this.PeerOwning(to) : this.Peers().Find(candidate => true);
            return peer != null && this.SendPacketTo(peer, from, to, channel, data);
        }

        private bool SendPacketTo(Peer peer, ulong from, ulong to, int channel, byte[] data)
        {
            return this.Send(peer, LoopbackLink.Frame(LoopbackLink.Packet, writer => { writer.Write(from); writer.Write(to); writer.Write(channel); writer.Write(data.Length); writer.Write(data); }));
        }

        public void Dispose()
        {
            this.disposed = true;
            if (this.listener != null)
            {
                this.listener.Stop();
            }

            foreach (Peer peer in this.Peers())
            {
                peer.Tcp.Close();
            }
        }

        private static byte[] Frame(byte kind, Action<BinaryWriter> write)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(0);
                    writer.Write(kind);
                    write(writer);
                    writer.Flush();
                    writer.Seek(0, SeekOrigin.Begin);
                    writer.Write((int)stream.Length - 4);
                }

                return stream.ToArray();
            }
        }

        private static void WriteIDs(BinaryWriter writer, ulong[] ids)
        {
            writer.Write(ids.Length);
            foreach (ulong id in ids)
            {
                writer.Write(id);
            }
        }

        private List<Peer> Peers()
        {
            lock (this.peers)
            {
                return new List<Peer>(this.peers);
            }
        }

        private Peer PeerOwning(ulong steamID)
        {
            return this.Peers().Find(peer => { lock (peer.IDs) { return peer.IDs.Contains(steamID); } });
        }

        private Peer Add(TcpClient tcp)
        {
            Peer peer = new Peer { Tcp = tcp, Stream = tcp.GetStream() };
            lock (this.peers)
            {
                this.peers.Add(peer);
            }

            new Thread(() => this.Read(peer)) { IsBackground = true, Name = "Steam loopback reader" }.Start();
            return peer;
        }

        private bool Send(Peer peer, byte[] frame)
        {
            try
            {
                lock (peer)
                {
                    peer.Stream.Write(frame, 0, frame.Length);
                }

                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is SocketException)
            {
                return false;
            }
        }

        private void Accept()
        {
            try
            {
                while (!this.disposed)
                {
                    TcpClient tcp = this.listener.AcceptTcpClient();
                    tcp.NoDelay = true;
                    this.Add(tcp);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Read(Peer peer)
        {
            try
            {
                BinaryReader reader = new BinaryReader(peer.Stream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    byte[] frame = reader.ReadBytes(length);
                    if (frame.Length < length)
                    {
                        break;
                    }

                    this.Handle(peer, frame);
                }
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException || exception is SocketException)
            {
            }

            lock (this.peers)
            {
                this.peers.Remove(peer);
            }

            if (!this.disposed)
            {
                this.client.Post(() => this.Lost(peer));
            }
        }

        private void Handle(Peer peer, byte[] frame)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(frame));
            SteamMatchMaking matchMaking = this.client.MatchMaking;
            switch (reader.ReadByte())
            {
                case LoopbackLink.Hello:
                case LoopbackLink.OwnID:
                {
                    bool hello = frame[0] == LoopbackLink.Hello;
                    int count = hello ? reader.ReadInt32() : 1;
                    lock (peer.IDs)
                    {
                        for (int index = 0; index < count; index++)
                        {
                            ulong id = reader.ReadUInt64();
                            peer.IDs.Add(id);
                            if (peer.User == 0UL)
                            {
                                peer.User = id;
                            }
                        }
                    }

                    if (hello)
                    {
                        this.client.Post(() => this.Welcome(peer));
                    }

                    break;
                }

                case LoopbackLink.Lobby:
                {
                    // Unlike Steam, where the backend sends a joining member the lobby's data and
                    // members, here the member takes the lobby only from this frame, which the
                    // owner builds in Welcome.
                    SteamLobby lobby = new SteamLobby { ID = reader.ReadUInt64(), Owner = reader.ReadUInt64(), Type = (ELobbyType)reader.ReadInt32(), GameServer = reader.ReadUInt64() };
                    byte[] key = reader.ReadBytes(32);
                    lock (peer.IDs)
                    {
                        peer.User = lobby.Owner;
                        peer.IDs.Add(lobby.Owner);
                    }

                    for (int index = reader.ReadInt32(); index > 0; index--)
                    {
                        lobby.Data[reader.ReadString()] = reader.ReadString();
                    }

                    for (int member = reader.ReadInt32(); member > 0; member--)
                    {
                        ulong id = reader.ReadUInt64();
                        lobby.AddMember(id);
                        for (int index = reader.ReadInt32(); index > 0; index--)
                        {
                            lobby.SetMemberData(id, reader.ReadString(), reader.ReadString());
                        }
                    }

                    this.client.Post(() => matchMaking.Enter(lobby, key));
                    break;
                }

                case LoopbackLink.LobbyData:
                {
                    string key = reader.ReadString();
                    string value = reader.ReadString();
                    this.client.Post(() => matchMaking.ApplyLobbyData(key, value));
                    break;
                }

                case LoopbackLink.MemberData:
                {
                    ulong member = reader.ReadUInt64();
                    string key = reader.ReadString();
                    string value = reader.ReadString();
                    if (this.IsOwner)
                    {
                        this.Broadcast(LoopbackLink.MemberDataFrame(member, key, value), peer);
                    }

                    this.client.Post(() => matchMaking.ApplyMemberData(member, key, value));
                    break;
                }

                case LoopbackLink.Member:
                {
                    ulong member = reader.ReadUInt64();
                    bool entered = reader.ReadBoolean();
                    this.client.Post(() => matchMaking.ApplyMember(member, entered));
                    break;
                }

                case LoopbackLink.GameServer:
                {
                    ulong server = reader.ReadUInt64();
                    this.client.Post(() => matchMaking.ApplyGameServer(server));
                    break;
                }

                case LoopbackLink.Packet:
                {
                    ulong from = reader.ReadUInt64();
                    ulong to = reader.ReadUInt64();
                    int channel = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    if (this.client.Owns(to))
                    {
                        SteamGameServer server = this.client.GameServer;
                        (server != null && (ulong)server.SteamID == to ? this.client.GameServerNetworking : this.client.Networking).Deliver(from, channel, data);
                    }
                    else if (this.IsOwner)
                    {
                        Peer target = this.PeerOwning(to);
                        if (target != null)
                        {
                            this.SendPacketTo(target, from, to, channel, data);
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>On the owner: a member said hello; it gets the lobby, the others learn it entered.</summary>
        private void Welcome(Peer peer)
        {
            SteamLobby lobby = this.client.MatchMaking.Lobby;
            if (lobby == null)
            {
                return;
            }

            this.client.MatchMaking.ApplyMember(peer.User, true);
            this.Broadcast(LoopbackLink.Frame(LoopbackLink.Member, writer => { writer.Write(peer.User); writer.Write(true); }), peer);
            this.Send(peer, LoopbackLink.Frame(LoopbackLink.Lobby, writer =>
            {
                writer.Write(lobby.ID);
                writer.Write(lobby.Owner);
                writer.Write((int)lobby.Type);
                writer.Write(lobby.GameServer);
                writer.Write(this.client.Key);
                writer.Write(lobby.Data.Count);
                foreach (KeyValuePair<string, string> pair in lobby.Data)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }

                writer.Write(lobby.Members.Count);
                foreach (ulong member in lobby.Members)
                {
                    writer.Write(member);
                    writer.Write(lobby.MemberData[member].Count);
                    foreach (KeyValuePair<string, string> pair in lobby.MemberData[member])
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value);
                    }
                }
            }));
        }

        /// <summary>A connection closed: on the owner the member left; on a member the owner, and so the lobby, is gone.</summary>
        private void Lost(Peer peer)
        {
            SteamLobby lobby = this.client.MatchMaking.Lobby;
            if (lobby == null || this.client.Link != this)
            {
                return;
            }

            // On a member this is the owner's connection closing. Steam would pass lobby ownership
            // to a remaining member, but this link picks no new owner. It only records that the
            // peer's user left.
            this.client.MatchMaking.ApplyMember(peer.User, false);
            if (this.IsOwner)
            {
                this.Broadcast(LoopbackLink.Frame(LoopbackLink.Member, writer => { writer.Write(peer.User); writer.Write(false); }), null);
            }
        }

        internal class Peer
        {
            public TcpClient Tcp;

            public NetworkStream Stream;

            public ulong User;

            public readonly HashSet<ulong> IDs = new HashSet<ulong>();
        }
    }
}
