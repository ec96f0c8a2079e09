/*
 * Tells an empire that a quest has begun, carrying the quest as given.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventQuestBegun : GameEvent
{
	public static StaticString Name = "EventQuestBegun";

	public Quest Quest { get; private set; }

	public EventQuestBegun(Empire empire, Quest quest) : base(empire, Name)
	{
		Quest = quest;
	}
}
