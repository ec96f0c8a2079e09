// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): a Steam user, lobby or game server id.
namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// A 64-bit Steam id; zero is no one.
    /// </summary>
    public struct SteamID
    {
        public static readonly SteamID Zero = new SteamID(0UL);

        private readonly ulong value;

        public SteamID(ulong value)
        {
            this.value = value;
        }

        public bool IsValid
        {
            get
            {
                return this.value != 0UL;
            }
        }

        public static explicit operator ulong(SteamID steamID)
        {
            return steamID.value;
        }

        public static bool operator ==(SteamID left, SteamID right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(SteamID left, SteamID right)
        {
            return left.value != right.value;
        }

        public override bool Equals(object obj)
        {
            return obj is SteamID && ((SteamID)obj).value == this.value;
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value.ToString();
        }
    }
}
