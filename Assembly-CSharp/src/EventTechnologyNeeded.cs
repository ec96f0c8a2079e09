/*
 * Game event that carries only an empire and its static Name, with no further payload.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTechnologyNeeded : GameEvent
{
    public EventTechnologyNeeded(Cyrotor.Unity.Game.Empire empire) : base(empire, EventTechnologyNeeded.Name)
	{
	}

	public static StaticString Name = new StaticString("EventTechnologyNeeded");
}
