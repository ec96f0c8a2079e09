/*
 * Base for resource discovery events. It stores the ResourceDefinition and takes the event name
 * from the caller, so each subclass supplies its own.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventResourceDiscovered : GameEvent
{
    public EventResourceDiscovered(Empire empire, ResourceDefinition resourceDefinition, StaticString name) : base(empire, name)
	{
		this.ResourceDefinition = resourceDefinition;
	}

	public ResourceDefinition ResourceDefinition { get; private set; }
}
