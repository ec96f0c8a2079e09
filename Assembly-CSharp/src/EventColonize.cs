/*
 * Carries a city to one empire under a fixed name, with no null check on the city.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventColonize : GameEvent
{
	public static StaticString Name = "EventColonize";

	public City City { get; private set; }

	public EventColonize(Cyrotor.Unity.Game.Empire empire, City city) : base(empire, Name)
	{
		City = city;
	}
}
