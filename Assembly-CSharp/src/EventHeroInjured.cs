/*
 * Hero event under its own fixed name; EventHeroBase keeps only the unit's GUID and rejects null.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventHeroInjured : EventHeroBase
{
	public static StaticString Name = "EventHeroInjured";

	public EventHeroInjured(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, Name)
	{
	}
}
