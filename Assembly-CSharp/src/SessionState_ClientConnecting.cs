/*
 * Session state while a client is connecting, adding nothing beyond the base state.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class SessionState_ClientConnecting : SessionState
{
    #region Constructors and Destructors

    public SessionState_ClientConnecting(Session session) : base(session)
    {
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Only calls the base Begin.
    /// </summary>
    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
    }

    #endregion
}
