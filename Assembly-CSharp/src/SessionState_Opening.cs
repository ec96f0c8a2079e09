/*
 * Session state while the session opens. Its Begin only defers to the base state.
 */
using Cyrotor.Unity.Framework;

public class SessionState_Opening : SessionState
{
    #region Constructors and Destructors

    public SessionState_Opening(Session session) : base(session)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
    }

    #endregion
 }
