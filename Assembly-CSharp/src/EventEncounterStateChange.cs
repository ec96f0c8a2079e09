/*
 * Forwards encounter state-change arguments to one empire under the general state-change name,
 * storing the arguments object unchecked.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventEncounterStateChange : GameEvent
{
	public static StaticString Name = "EventEncounterStateChange";

	public EncounterStateChangeEventArgs EventArgs { get; private set; }

	public EventEncounterStateChange(Cyrotor.Unity.Game.Empire empire, EncounterStateChangeEventArgs eventArgs) : base(empire, Name)
	{
		EventArgs = eventArgs;
	}
}
