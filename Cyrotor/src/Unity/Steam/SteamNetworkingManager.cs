/*
 * Reads the P2P packets of both the user's and the game server's Steam networking each frame on
 * channels 0 to 15, and raises MessageReceived for every packet except those on the last channel,
 * which carries the time exchange. Update first calls RequestOwnerTime, which restarts the
 * estimate when the lobby owner changes and sends the owner a request at most once a second. The
 * owner answers each request with its own Time. The member keeps the offset computed from the
 * answer with the shortest round trip. The services are registered only once Steam is running.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// Reads the P2P packets each frame and raises them as messages; gives the clock shared with the lobby
    /// owner (members ask the owner its time once a second and keep the offset of the quickest answer).
    /// </summary>
    public class SteamNetworkingManager : Manager, ISteamNetworkingService, ITimeSynchronizationService
    {
        public const int MaximumChannel = 15;

        private const int TimeSynchronizationChannel = SteamNetworkingManager.MaximumChannel;

        /// <summary>
        /// A single static clock, started when the class is first used, gives LocalTime as
        /// monotonic seconds to every instance.
        /// </summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// Seconds added to LocalTime to give the owner's clock; it stays 0 until an answer arrives
        /// from the current owner.
        /// </summary>
        private double offset;

        /// <summary>
        /// The shortest round trip seen for the current owner; MaxValue means no answer yet, which
        /// PartiallySynchronized reads as not synchronized.
        /// </summary>
        private double bestRoundTrip = double.MaxValue;

        /// <summary>
        /// MinValue makes the first request go out on the first Update that has a valid remote
        /// owner.
        /// </summary>
        private double lastRequestTime = double.MinValue;

        private SteamID synchronizedOwner;

        public event EventHandler<SteamNetworkingMessageReceivedEventArgs> MessageReceived;

        public double Time
        {
            get
            {
                return this.LocalTime + this.offset;
            }
        }

        public bool PartiallySynchronized
        {
            get
            {
                SteamID owner = this.LobbyOwner;
                // True when there is no lobby, when this user owns the lobby, or once at least one
                // answer has come from the current owner.
                return !owner.IsValid || owner == SteamAPI.SteamUser.SteamID || (owner == this.synchronizedOwner && this.bestRoundTrip < double.MaxValue);
            }
        }

        private double LocalTime
        {
            get
            {
                return SteamNetworkingManager.Clock.Elapsed.TotalSeconds;
            }
        }

        private SteamID LobbyOwner
        {
            get
            {
                SteamMatchMaking matchMaking = SteamAPI.SteamMatchMaking;
                return matchMaking != null && matchMaking.CurrentLobby.IsValid ? matchMaking.GetLobbyOwner(matchMaking.CurrentLobby) : SteamID.Zero;
            }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            // Checks once a frame until Steam is running, so neither service is registered before
            // that.
            while (!SteamAPI.IsSteamRunning)
            {
                yield return null;
            }

            Services.AddService<ISteamNetworkingService>(this);
            Services.AddService<ITimeSynchronizationService>(this);
        }

        private bool SendMessage(Message message, SteamID steamIDRemote, int channel)
        {
            SteamNetworking networking = SteamAPI.SteamNetworking;
            byte[] bytes = message.ToBytes();
            // Returns false without sending when Steam networking is not available.
            return networking != null && networking.SendP2PPacket(steamIDRemote, bytes, (uint)bytes.Length, channel);
        }

        protected virtual void Update()
        {
            if (!SteamAPI.IsSteamRunning)
            {
                return;
            }

            this.RequestOwnerTime();
            foreach (SteamNetworking networking in new[] { SteamAPI.SteamNetworking, SteamAPI.SteamGameServerNetworking })
            {
                for (int channel = 0; channel <= SteamNetworkingManager.MaximumChannel; channel++)
                {
                    byte[] data;
                    SteamID steamIDRemote;
                    // The loop drains every queued packet on this channel within the same frame.
                    while (networking.ReadP2PPacket(out data, out steamIDRemote, channel))
                    {
                        Message message = Message.FromBytes(data);
                        // Packets on the last channel are cast to TimeSynchronizationMessage and
                        // never reach MessageReceived listeners.
                        if (channel == SteamNetworkingManager.TimeSynchronizationChannel)
                        {
                            this.OnTimeSynchronizationMessage((TimeSynchronizationMessage)message, steamIDRemote);
                        }
                        else if (this.MessageReceived != null)
                        {
                            this.MessageReceived(this, new SteamNetworkingMessageReceivedEventArgs(message, steamIDRemote, networking, channel));
                        }
                    }
                }
            }
        }

        private void RequestOwnerTime()
        {
            SteamID owner = this.LobbyOwner;
            if (owner != this.synchronizedOwner)
            {
                this.synchronizedOwner = owner;
                // A new owner's clock has no relation to the old one, so the offset and the best
                // round trip start over.
                this.offset = 0.0;
                this.bestRoundTrip = double.MaxValue;
            }

            // Only a member that does not own the lobby sends requests, and at most one per second
            // of LocalTime.
            if (owner.IsValid && owner != SteamAPI.SteamUser.SteamID && this.LocalTime - this.lastRequestTime >= 1.0)
            {
                this.lastRequestTime = this.LocalTime;
                this.SendMessage(new TimeSynchronizationMessage(this.LocalTime, 0.0), owner, SteamNetworkingManager.TimeSynchronizationChannel);
            }
        }

        private void OnTimeSynchronizationMessage(TimeSynchronizationMessage message, SteamID steamIDRemote)
        {
            // A zero OwnerTime marks a request; the answer echoes the request time and adds this
            // side's Time.
            if (message.OwnerTime == 0.0)
            {
                this.SendMessage(new TimeSynchronizationMessage(message.RequestTime, this.Time), steamIDRemote, SteamNetworkingManager.TimeSynchronizationChannel);
                return;
            }

            double roundTrip = this.LocalTime - message.RequestTime;
            // Answers from anyone other than the current owner, and answers no quicker than the
            // best so far, leave the offset unchanged.
            if (steamIDRemote == this.synchronizedOwner && roundTrip < this.bestRoundTrip)
            {
                this.bestRoundTrip = roundTrip;
                // Assumes the answer took half the round trip to come back. Example: a request
                // sent at local 10.0 gets owner time 50.3, received at local 10.2; the round trip
                // is 0.2 and the offset is 50.3 + 0.1 - 10.2 = 40.2, so Time reads 50.4.
                this.offset = message.OwnerTime + roundTrip / 2.0 - this.LocalTime;
            }
        }
    }
}
