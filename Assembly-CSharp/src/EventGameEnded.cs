/*
 * Signals the end of the game as a plain event with no empire or payload.
 */
using Cyrotor;
using Cyrotor.Unity.Event;


public class EventGameEnded : Event
{
	public static StaticString Name = "EventGameEnded";

	public EventGameEnded() : base(Name)
	{
	}
}
