/*
 * Game event that pairs an empire with a Village, keeping the reference as passed and using its
 * own static Name for the GameEvent base.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventVillagePacified : GameEvent
{
    public EventVillagePacified(Cyrotor.Unity.Game.Empire empire, Village village) : base(empire, EventVillagePacified.Name)
	{
		this.Village = village;
	}

	public static StaticString Name = new StaticString("EventVillagePacified");

	public Village Village { get; private set; }
}
