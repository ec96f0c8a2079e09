/*
 * Hero event under its own fixed name; the GUID storage and null check are inherited from
 * EventHeroBase.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventHeroLevelUp : EventHeroBase
{
	public static StaticString Name = "EventHeroLevelUp";

	public EventHeroLevelUp(Cyrotor.Unity.Game.Empire empire, Unit unit) : base(empire, unit, Name)
	{
	}
}
