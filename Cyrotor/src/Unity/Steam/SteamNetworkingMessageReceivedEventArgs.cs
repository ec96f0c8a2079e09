using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Steam
{
    /// <summary>
    /// A message that arrived over Steam networking, with its sender, the endpoint that received it and the channel.
    /// </summary>
    public class SteamNetworkingMessageReceivedEventArgs : EventArgs
    {
        public SteamNetworkingMessageReceivedEventArgs(IMessage message, SteamID steamIDRemote, SteamNetworking steamNetworking, int channel)
        {
            this.Message = message;
            this.SteamIDRemote = steamIDRemote;
            this.SteamNetworking = steamNetworking;
            this.Channel = channel;
        }

        public IMessage Message { get; private set; }

        public SteamID SteamIDRemote { get; private set; }

        /// <summary>The endpoint that received it: the user's or its game server's.</summary>
        public SteamNetworking SteamNetworking { get; private set; }

        public int Channel { get; private set; }
    }
}
