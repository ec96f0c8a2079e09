/*
 * Strategic counterpart of the luxury discovery event: it carries the same ResourceDefinition
 * payload but hands its own static Name to EventResourceDiscovered.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventResourceTypeStrategicDiscovered : EventResourceDiscovered
{
    public EventResourceTypeStrategicDiscovered(Empire empire, ResourceDefinition resourceDefinition) : base(empire, resourceDefinition, EventResourceTypeStrategicDiscovered.Name)
	{
	}

	public static StaticString Name = new StaticString("EventResourceTypeStrategicDiscovered");
}
