/*
 * Forwards encounter state-change arguments to one empire under the begun name; the arguments
 * object is stored exactly as passed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventEncounterBegun : GameEvent
{
	public static StaticString Name = "EventEncounterBegun";

	public EncounterStateChangeEventArgs EventArgs { get; private set; }

	public EventEncounterBegun(Cyrotor.Unity.Game.Empire empire, EncounterStateChangeEventArgs eventArgs) : base(empire, Name)
	{
		EventArgs = eventArgs;
	}
}
