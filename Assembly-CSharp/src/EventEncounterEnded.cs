/*
 * Forwards encounter state-change arguments to one empire under the ended name; the arguments
 * object is stored exactly as passed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventEncounterEnded : GameEvent
{
	public static StaticString Name = "EventEncounterEnded";

	public EncounterStateChangeEventArgs EventArgs { get; private set; }

	public EventEncounterEnded(Cyrotor.Unity.Game.Empire empire, EncounterStateChangeEventArgs eventArgs) : base(empire, Name)
	{
		EventArgs = eventArgs;
	}
}
