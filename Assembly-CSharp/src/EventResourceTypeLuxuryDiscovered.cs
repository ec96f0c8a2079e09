/*
 * Luxury resource discovery event that passes its own static Name to EventResourceDiscovered. The
 * static field is set before any instance is built, so the base always receives it.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventResourceTypeLuxuryDiscovered : EventResourceDiscovered
{
    public EventResourceTypeLuxuryDiscovered(Empire empire, ResourceDefinition resourceDefinition) : base(empire, resourceDefinition, EventResourceTypeLuxuryDiscovered.Name)
	{
	}

	public static StaticString Name = new StaticString("EventResourceTypeLuxuryDiscovered");
}
