// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): the local user and the auth tickets it hands
// to a game server.
using System;
using System.Security.Cryptography;

namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// The local Steam user. A ticket is the user's id, a nonce, and a MAC under the key that the lobby's
    /// owner shares with its members, so that the game server can check who sent it.
    /// </summary>
    public class SteamUser
    {
        private readonly SteamClient client;

        internal SteamUser(SteamClient client, SteamID steamID)
        {
            this.client = client;
            this.SteamID = steamID;
        }

        public SteamID SteamID { get; private set; }

        /// <summary>Writes a new ticket into the buffer; answers its handle, 0 if the buffer is too small.</summary>
        public uint GetAuthSessionTicket(byte[] ticket, int maxLength, out uint length)
        {
            length = 0u;
            if (ticket == null || maxLength < SteamUser.TicketLength || ticket.Length < SteamUser.TicketLength)
            {
                return 0u;
            }

            BitConverter.GetBytes((ulong)this.SteamID).CopyTo(ticket, 0);
            RandomNumberGenerator.Fill(new Span<byte>(ticket, 8, 8));
            SteamUser.Sign(this.client.Key, ticket).CopyTo(ticket, 16);
            length = SteamUser.TicketLength;
            return BitConverter.ToUInt32(ticket, 8) | 1u;
        }

        internal const int TicketLength = 48;

        internal static byte[] Sign(byte[] key, byte[] ticket)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(ticket, 0, 16);
            }
        }
    }
}
