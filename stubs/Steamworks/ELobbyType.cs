// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): who may see a lobby.
namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// A lobby's visibility. Local: in this process only (single player); the others listen on the loopback port.
    /// </summary>
    public enum ELobbyType
    {
        Local,
        Private,
        FriendsOnly,
        Public,
    }
}
