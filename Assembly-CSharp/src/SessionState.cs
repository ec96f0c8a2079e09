/*
 * Base for session states. It keeps the session and listens to its changes until the session is
 * released.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public class SessionState : FiniteState
{
    #region Constructors and Destructors

    public SessionState(Session session)
    {
        this.Session = session;
        // Subscribed for the whole lifetime of the state object, not just between Begin and End.
        this.Session.SessionChange += Session_SessionChange;
    }

    ~SessionState()
    {
        this.Session = null;
    }

    #endregion

    #region Properties

    protected Session Session { get; private set; }

    #endregion

    #region Public Methods and Operators

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
    }

    #endregion

    #region Methods

    protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case SessionChangeAction.Release:
            {
                // On release the handler detaches itself, so the session's event no longer
                // references this state.
                this.Session.SessionChange -= Session_SessionChange;
                break;
            }
        }
    }

    #endregion
}
