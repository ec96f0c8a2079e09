/*
 * Tells an empire that it discovered a minor faction, with the world position of the discovery; it
 * mirrors the major-faction discovery event but carries a MinorFaction.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventMinorFactionDiscovery : GameEvent
{
	public static StaticString Name = "EventMinorFactionDiscovery";

	public MinorFaction MinorFaction { get; private set; }

	public WorldPosition DiscoveryPosition { get; private set; }

	public EventMinorFactionDiscovery(Cyrotor.Unity.Game.Empire empire, MinorFaction minorFaction, WorldPosition discoveryPosition) : base(empire, Name)
	{
		MinorFaction = minorFaction;
		DiscoveryPosition = discoveryPosition;
	}
}
