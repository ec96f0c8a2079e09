/*
 * Hero event under its own fixed name; EventHeroBase stores the GUID and checks for null.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventHeroAvailable : EventHeroBase
{
	public static StaticString Name = "EventHeroAvailable";

	public EventHeroAvailable(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, Name)
	{
	}
}
