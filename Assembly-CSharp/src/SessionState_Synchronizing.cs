/*
 * Waits until the time synchronization service reports partial synchronization, then moves the
 * session to SessionState_Opened. It posts local chat notes on entry and exit.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;

public class SessionState_Synchronizing : SessionState
{
    #region Fields

    private ITimeSynchronizationService timeSyncService;

    #endregion

    #region Constructors and Destructors

    public SessionState_Synchronizing(Session session) : base(session)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.timeSyncService = Services.GetService<ITimeSynchronizationService>();

        this.Session.SendLocalChatMessage("s:/Synchronizing...");
    }

    public override void End(bool abort)
    {
        base.End(abort);

        // Posted on End whether or not the state was aborted.
        this.Session.SendLocalChatMessage("s:/Synchronized.");
    }

    public override void Run()
    {
        // Checked on every Run, with no time limit here.
        if (this.timeSyncService.PartiallySynchronized)
        {
            this.Session.PostStateChange(typeof(SessionState_Opened));
        }
    }

    #endregion
}
