/*
 * Game event that pairs an empire with a Village reference, stored as given and named by the
 * static Name passed to the GameEvent base.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventVillageDestroyed : GameEvent
{
    public EventVillageDestroyed(Cyrotor.Unity.Game.Empire empire, Village village) : base(empire, EventVillageDestroyed.Name)
	{
		this.Village = village;
	}

	public static StaticString Name = new StaticString("EventVillageDestroyed");

	public Village Village { get; private set; }
}
