/*
 * Abstract base for interaction outcomes: subclasses pass their own event name, and the base keeps
 * the instigator's GUID without any empire.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public abstract class EventInteractionComplete : Event
{
	public GameEntityGUID InstigatorGUID { get; private set; }

	public EventInteractionComplete(StaticString eventName, GameEntityGUID instigatorGUID) : base(eventName)
	{
		InstigatorGUID = instigatorGUID;
	}
}
