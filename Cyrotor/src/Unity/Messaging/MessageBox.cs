/*
 * Sends and receives serialized messages over one Steam peer-to-peer networking endpoint on a
 * fixed channel. Outgoing messages are turned into bytes once and sent to each given Steam id.
 * Incoming messages come from the networking service's MessageReceived event, which is subscribed
 * in the constructor and unsubscribed in Dispose. The handler queues only those for this box's own
 * endpoint and channel, and TryReceiveMessage takes them out oldest first.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Steam;

namespace Cyrotor.Unity.Messaging
{
    /// <summary>
    /// A mailbox on one Steam networking endpoint (the user's, or its game server's): it sends messages to Steam
    /// ids, and keeps the ones that the networking service reports for its endpoint until they are taken.
    /// </summary>
    public class MessageBox : IDisposable
    {
        /// <summary>
        /// The channel for sending and the only channel the receive handler accepts, so two boxes
        /// talk only when both use it.
        /// </summary>
        public const int Channel = 0;

        /// <summary>
        /// Received messages with their senders, first in first out; emptied by Dispose.
        /// </summary>
        private readonly Queue<KeyValuePair<SteamID, IMessage>> messages = new Queue<KeyValuePair<SteamID, IMessage>>();

        /// <summary>
        /// Set to null by Dispose, which is how SendMessage detects a disposed box.
        /// </summary>
        private SteamNetworking steamNetworking;

        private ISteamNetworkingService steamNetworkingService;

        public MessageBox(SteamNetworking steamNetworking)
        {
            if (steamNetworking == null)
            {
                throw new ArgumentNullException("steamNetworking");
            }

            this.steamNetworking = steamNetworking;
            // The service is looked up only after the null check, and the constructor throws
            // before subscribing if it is missing, so a failed construction leaves no handler
            // attached.
            this.steamNetworkingService = Services.GetService<ISteamNetworkingService>();
            if (this.steamNetworkingService == null)
            {
                throw new InvalidOperationException("No Steam networking service.");
            }

            this.steamNetworkingService.MessageReceived += this.SteamNetworkingService_MessageReceived;
        }

        public void SendMessage(ref Message message, params SteamID[] steamIDRemotes)
        {
            if (this.steamNetworking == null)
            {
                throw new ObjectDisposedException(typeof(MessageBox).Name);
            }

            // Serialized once; the same bytes go to every recipient.
            byte[] bytes = message.ToBytes();
            foreach (SteamID steamIDRemote in steamIDRemotes)
            {
                // A failed send is logged and the loop goes on to the next recipient; an empty
                // recipient list sends nothing.
                if (!this.steamNetworking.SendP2PPacket(steamIDRemote, bytes, (uint)bytes.Length, MessageBox.Channel))
                {
                    Diagnostics.Diagnostics.LogError("[MessageBox] Message {0} could not reach {1}.", message.ID, steamIDRemote);
                }
            }
        }

        public bool TryReceiveMessage(ref IMessage message, ref SteamID steamIDRemote)
        {
            // When the queue is empty, false is returned and both ref arguments are left as they
            // were.
            if (this.messages.Count == 0)
            {
                return false;
            }

            KeyValuePair<SteamID, IMessage> pair = this.messages.Dequeue();
            steamIDRemote = pair.Key;
            message = pair.Value;
            return true;
        }

        public void Dispose()
        {
            if (this.steamNetworkingService != null)
            {
                // Unsubscribing first stops further enqueues; the null checks let a second Dispose
                // do nothing harmful.
                this.steamNetworkingService.MessageReceived -= this.SteamNetworkingService_MessageReceived;
                this.steamNetworkingService = null;
            }

            this.steamNetworking = null;
            this.messages.Clear();
        }

        private void SteamNetworkingService_MessageReceived(object sender, SteamNetworkingMessageReceivedEventArgs e)
        {
            // The reference comparison tells the user's endpoint from the game server's, so each
            // box keeps only its own endpoint's traffic.
            if (e.SteamNetworking == this.steamNetworking && e.Channel == MessageBox.Channel)
            {
                this.messages.Enqueue(new KeyValuePair<SteamID, IMessage>(e.SteamIDRemote, e.Message));
            }
        }
    }
}
