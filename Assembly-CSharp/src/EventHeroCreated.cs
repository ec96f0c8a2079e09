/*
 * Hero event under its own fixed name; the unit's GUID and the null check come from EventHeroBase.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventHeroCreated : EventHeroBase
{
	public static StaticString Name = "EventHeroCreated";

	public EventHeroCreated(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, Name)
	{
	}
}
