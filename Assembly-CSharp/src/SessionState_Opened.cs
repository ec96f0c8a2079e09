using Cyrotor.Unity.Framework;

/// <summary>
/// The lobby is open and its clock synchronized: the members choose their slots; once the local player is
/// ready, the session goes to the ready state.
/// </summary>
public class SessionState_Opened : SessionState
{
	public SessionState_Opened(Session session) : base(session)
	{
	}

	public override void Run()
	{
		base.Run();
		if (this.Session.LocalPlayerReady)
		{
			this.Session.PostStateChange(typeof(SessionState_OpenedAndReady));
		}
	}
}
