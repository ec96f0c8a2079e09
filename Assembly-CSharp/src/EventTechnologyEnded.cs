/*
 * Game event that pairs an empire with a ConstructibleElement, stored as given and named by the
 * static Name passed to the GameEvent base.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventTechnologyEnded : GameEvent
{
    public EventTechnologyEnded(Cyrotor.Unity.Game.Empire empire, ConstructibleElement constructibleElement) : base(empire, EventTechnologyEnded.Name)
	{
		this.ConstructibleElement = constructibleElement;
	}

	public static StaticString Name = new StaticString("EventTechnologyEnded");

	public ConstructibleElement ConstructibleElement { get; private set; }
}
