/*
 * Signals, with no empire and no payload, that game-ending conditions were handled.
 */
using Cyrotor;
using Cyrotor.Unity.Event;


public class EventDealtWithGameEndingConditions : Event
{
	public static StaticString Name = "EventDealtWithGameEndingConditions";

	public EventDealtWithGameEndingConditions() : base(Name)
	{
	}
}
