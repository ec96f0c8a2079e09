/// <summary>
/// Session state for a disconnected client, with no behaviour of its own.
/// </summary>
public class SessionState_ClientDisconnected : SessionState
{
    #region Constructors and Destructors

    public SessionState_ClientDisconnected(Session session) : base(session)
    {
    }

    #endregion
}
