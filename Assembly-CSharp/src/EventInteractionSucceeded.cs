/*
 * Success outcome of an interaction, adding the droppables passed in; the array is kept as given,
 * so it may be null.
 */
using Cyrotor;
using Cyrotor.Unity.Game;


public class EventInteractionSucceeded : EventInteractionComplete
{
	public static StaticString Name = "EventInteractionSucceeded";

	public IDroppable[] Droppables { get; private set; }

	public EventInteractionSucceeded(GameEntityGUID instigatorGUID, IDroppable[] droppables) : base(Name, instigatorGUID)
	{
		Droppables = droppables;
	}
}
