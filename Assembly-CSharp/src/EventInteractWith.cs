/*
 * Tells an empire that an instigator entity interacted with a target, together with the quest
 * marker involved; none of the three arguments is checked.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventInteractWith : GameEvent
{
	public static StaticString Name = "EventInteractWith";

	public IGameEntity Instigator { get; private set; }

	public QuestMarker QuestMarker { get; private set; }

	public IGameEntity Target { get; private set; }

	public EventInteractWith(Empire empire, IGameEntity instigator, IGameEntity target, QuestMarker questMarker) : base(empire, Name)
	{
		Instigator = instigator;
		Target = target;
		QuestMarker = questMarker;
	}
}
