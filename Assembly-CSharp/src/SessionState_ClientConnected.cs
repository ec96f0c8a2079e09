/*
 * Session state for a connected client, adding nothing to the base state.
 */
using Cyrotor.Unity.Framework;

public class SessionState_ClientConnected : SessionState
{
    #region Constructors and Destructors

    public SessionState_ClientConnected(Session session) : base(session)
    {
    }

    #endregion
}
