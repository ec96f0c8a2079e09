// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): the game server's verdict on an auth ticket.
namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// The answer of SteamGameServer.BeginAuthSession.
    /// </summary>
    public enum EAuthSessionResponse
    {
        k_EAuthSessionResponseOK = 0,
        k_EAuthSessionResponseUserNotConnectedToSteam = 1,
        k_EAuthSessionResponseAuthTicketCanceled = 6,
        k_EAuthSessionResponseAuthTicketInvalid = 8,
    }
}
