// Stand-in for the Steam interop (Cyrotor.Interop.Steamworks): how a game server authenticates its users.
namespace Cyrotor.Interop.Steamworks
{
    /// <summary>
    /// The game server's authentication mode.
    /// </summary>
    public enum EServerMode
    {
        eServerModeInvalid,
        eServerModeNoAuthentication,
        eServerModeAuthentication,
        eServerModeAuthenticationAndSecure,
    }
}
