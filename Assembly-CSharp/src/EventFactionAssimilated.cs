/*
 * Reports a faction's assimilation status to an empire; one event name covers both outcomes, so
 * handlers must read the Assimilated flag.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventFactionAssimilated : GameEvent
{
	public static StaticString Name = "EventFactionAssimilated";

	public bool Assimilated { get; private set; }

	public Faction Faction { get; private set; }

	public EventFactionAssimilated(Cyrotor.Unity.Game.Empire empire, Faction faction, bool assimilated) : base(empire, Name)
	{
		Assimilated = assimilated;
		Faction = faction;
	}
}
