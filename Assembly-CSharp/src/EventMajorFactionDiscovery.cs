/*
 * Tells an empire that it discovered another empire at a world position; the discovered empire
 * uses the unqualified Empire type, while the receiver uses the framework type.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventMajorFactionDiscovery : GameEvent
{
	public static StaticString Name = "EventMajorFactionDiscovery";

	public Empire DiscoveredEmpire { get; private set; }

	public WorldPosition DiscoveryPosition { get; private set; }

	public EventMajorFactionDiscovery(Cyrotor.Unity.Game.Empire empire, Empire discoveredEmpire, WorldPosition discoveryPosition) : base(empire, Name)
	{
		DiscoveredEmpire = discoveredEmpire;
    DiscoveryPosition = discoveryPosition;
	}
}
