/*
 * Carries a city under siege to one empire under a fixed name; the city is stored without a null
 * check.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventCitySiegeUpdate : GameEvent
{
	public static StaticString Name = "EventCitySiegeUpdate";

	public City City { get; private set; }

	public EventCitySiegeUpdate(Cyrotor.Unity.Game.Empire empire, City city) : base(empire, Name)
	{
		City = city;
	}
}
