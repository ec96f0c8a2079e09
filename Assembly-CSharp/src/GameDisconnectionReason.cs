/// <summary>
/// Reasons for a game disconnection, from Default through leaving and connection or authentication
/// failures, plus _Debug at 0xff.
/// </summary>
public enum GameDisconnectionReason
{
    Default,

    ClientLeft,

    HostLeft,

    SteamFailure,

    P2PFailure,

    SteamServerFailure,

    AuthFailure,

    _Debug = 0xff
}
