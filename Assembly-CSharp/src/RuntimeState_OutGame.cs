using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;


/// <summary>
/// Runtime state that closes the open session (its game is released with it) and asks the view service to switch to
/// the out-of-game view when it begins.
/// </summary>
public class RuntimeState_OutGame : RuntimeState
{
	private IViewService viewService;

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Services.GetService<ISessionService>().CloseSession();
		this.viewService = Services.GetService<IViewService>();
		// Without a view service the state still begins but no view change is posted.
		if (this.viewService != null)
		{
			this.viewService.PostViewChange(typeof(OutGameView), parameters);
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}
}
