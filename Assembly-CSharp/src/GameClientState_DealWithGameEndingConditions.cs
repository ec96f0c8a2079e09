/*
 * Handles the end of the game. Begin hides the loading screen, restores the default cursor,
 * subscribes to the event service and then raises EventGameEnded. When an
 * EventDealtWithGameEndingConditions is raised, the client moves to
 * GameClientState_DealtWithGameEndingConditions. End drops the subscription.
 */
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GameClientState_DealWithGameEndingConditions : GameClientState
{
	public GameClientState_DealWithGameEndingConditions(GameClient gameClient) : base(gameClient)
	{
	}

	private IEventService EventService { get; set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		IGuiService service = Services.GetService<IGuiService>();

		if (service != null)
		{
			service.Hide(typeof(LoadingScreen));
			service.ChangeCursorToDefault();
		}

		string victoryCondition = this.GameClient.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null);
		
		this.EventService = Services.GetService<IEventService>();
		// Subscribing before Notify means the handler is already attached when the game-ended
		// event goes out.
		this.EventService.EventRaise += this.EventService_EventRaise;

		EventGameEnded eventGameEnded = new EventGameEnded();
		this.EventService.Notify(eventGameEnded);
	}

	public override void End(bool abort)
	{
		if (this.EventService != null)
		{
			this.EventService.EventRaise -= this.EventService_EventRaise;
			this.EventService = null;
		}
		base.End(abort);
	}

	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		// Every other raised event is ignored.
		if (e.RaisedEvent is EventDealtWithGameEndingConditions)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_DealtWithGameEndingConditions), new object[] { });
		}
	}
}
