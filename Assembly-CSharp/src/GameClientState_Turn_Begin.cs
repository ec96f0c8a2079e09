/*
 * Runs the start of a client turn. Begin hides the loading screen, switches to the world view if
 * another view is showing, resets the cursor and starts a coroutine. That coroutine sends a
 * begin-turn event and then runs each empire's passes one after another. Run advances the
 * coroutine on each call and, once it has finished, posts a change to the main turn state.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System.Collections;

public class GameClientState_Turn_Begin : GameClientState
{
	[Ancillary]
	private IEventService EventService
	{
		get;
		set;
	}

	public GameClientState_Turn_Begin(GameClient gameClient) : base(gameClient)
	{
		this.CanSendOrder = true;
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.EventService = Services.GetService<IEventService>();
		IGuiService service = Services.GetService<IGuiService>();
		if (service != null)
		{
			service.Hide(typeof(LoadingScreen));
		}
		IViewService service2 = Services.GetService<IViewService>();
		// The view change is posted only when there is no current view or it is not already a
		// WorldView, so an active world view is not reloaded.
		if (service2 != null && (service2.CurrentView == null || service2.CurrentView.GetType() != typeof(WorldView)))
		{
			service2.PostViewChange(typeof(WorldView), new object[0]);
		}
		if (service != null)
		{
			service.ChangeCursorToDefault();
		}
		// Nothing in this coroutine advances on its own; Run must keep calling it.
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.EventService = null;
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_Turn_Main), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		if (this.EventService != null)
		{
			this.EventService.Notify(new EventBeginTurn(this.GameClient.Game.Turn));
		}
		for (int index = 0; index < this.GameClient.Game.Empires.Length; index++)
		{
			// Each empire's passes must finish before that empire is refreshed and the next empire
			// starts.
			yield return this.GameClient.Game.Empires[index].DoPasses("GameClientState_Turn_Begin");
			this.GameClient.Game.Empires[index].Refresh(true);
		}
		yield break;
	}

	private Coroutine coroutine;
}
