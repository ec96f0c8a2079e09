/*
 * Session state after launching, with no behaviour of its own.
 */
using Cyrotor.Unity.Framework;

public class SessionState_OpenedAndLaunched : SessionState
{
    #region Constructors and Destructors

    public SessionState_OpenedAndLaunched(Session session) : base(session)
    {
    }

    #endregion
 }
