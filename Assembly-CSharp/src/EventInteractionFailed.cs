/*
 * Failure outcome of an interaction, carrying only the instigator GUID from its base.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventInteractionFailed : EventInteractionComplete
{
	public static StaticString Name = "EventInteractionFailed";

	public EventInteractionFailed(GameEntityGUID instigatorGUID) : base(Name, instigatorGUID)
	{
	}
}
