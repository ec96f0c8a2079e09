/*
 * Tells an empire that a minor faction can now be assimilated; the faction is stored without a
 * null check.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventMinorFactionAssimilable : GameEvent
{
	public static StaticString Name = "EventMinorFactionAssimilable";

	public MinorFaction MinorFaction { get; private set; }

	public EventMinorFactionAssimilable(Cyrotor.Unity.Game.Empire empire, MinorFaction minorFaction) : base(empire, Name)
	{
		MinorFaction = minorFaction;
	}
}
