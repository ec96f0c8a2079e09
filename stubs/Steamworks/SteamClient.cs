// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): one Steam user's connection. No Steam client runs
// here. A single-player lobby lives in this object alone; a network lobby's owner listens on a loopback port of
// this machine and the members connect to it, so that lobby data, member data and P2P packets go between the
// Player processes (the owner relays packets between members). Callbacks wait in a queue for RunCallbacks.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// One Steam user with its matchmaking, networking and game server; SteamAPI holds the process's one.
    /// </summary>
    public class SteamClient : IDisposable
    {
        private static int counter;

        private readonly ConcurrentQueue<Action> callbacks = new ConcurrentQueue<Action>();

        private readonly HashSet<ulong> ownIDs = new HashSet<ulong>();

        public SteamClient()
        {
            this.Key = RandomNumberGenerator.GetBytes(32);
            this.User = new SteamUser(this, this.NewID(0x0110000100000000UL));
            this.AddOwnID(this.User.SteamID);
            this.Networking = new SteamNetworking(this, false);
            this.GameServerNetworking = new SteamNetworking(this, true);
            this.MatchMaking = new SteamMatchMaking(this);
        }

        public SteamUser User { get; private set; }

        public SteamNetworking Networking { get; private set; }

        /// <summary>The game server's endpoint: it receives what the process's user sends to itself or to its game server.</summary>
        public SteamNetworking GameServerNetworking { get; private set; }

        public SteamMatchMaking MatchMaking { get; private set; }

        public SteamGameServer GameServer { get; internal set; }

        /// <summary>The key that auth tickets are signed with: the lobby owner's, once in its lobby.</summary>
        internal byte[] Key { get; set; }

        internal LoopbackLink Link { get; set; }

        public void RunCallbacks()
        {
            Action callback;
            while (this.callbacks.TryDequeue(out callback))
            {
                callback();
            }
        }

        public void Dispose()
        {
            this.MatchMaking.Leave();
        }

        internal SteamID NewID(ulong prefix)
        {
            ulong serial = (ulong)(ushort)Interlocked.Increment(ref SteamClient.counter);
            return new SteamID(prefix | ((ulong)(uint)Environment.ProcessId << 16) | serial);
        }

        internal void Post(Action callback)
        {
            this.callbacks.Enqueue(callback);
        }

        internal bool Owns(ulong steamID)
        {
            lock (this.ownIDs)
            {
                return this.ownIDs.Contains(steamID);
            }
        }

        internal void AddOwnID(SteamID steamID)
        {
            lock (this.ownIDs)
            {
                this.ownIDs.Add((ulong)steamID);
            }

            if (this.Link != null)
            {
                this.Link.Announce((ulong)steamID);
            }
        }

        internal void RemoveOwnID(SteamID steamID)
        {
            lock (this.ownIDs)
            {
                this.ownIDs.Remove((ulong)steamID);
            }
        }

        internal ulong[] OwnIDs()
        {
            lock (this.ownIDs)
            {
                return new List<ulong>(this.ownIDs).ToArray();
            }
        }
    }
}
