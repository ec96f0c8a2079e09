/*
 * Raised for one empire with no payload beyond the fixed event name.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpirePlanNeeded : GameEvent
{
	public static StaticString Name = "EventEmpirePlanNeeded";

	public EventEmpirePlanNeeded(Cyrotor.Unity.Game.Empire empire) : base(empire, Name)
	{
	}
}
