namespace Cyrotor.Unity.Session
{
    /// <summary>
    /// A session's kind: single player (a lobby in the process), or a network lobby that is private, for friends
    /// (Protected) or public. The lobby states also name the local user's part in a network lobby (Host, Client,
    /// Reconnecting); a session reports its kind.
    /// </summary>
    public enum SessionMode
    {
        SinglePlayer,
        Private,
        Protected,
        Public,
        Host,
        Client,
        Reconnecting,
    }
}
