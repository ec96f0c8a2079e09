/*
 * Game event that pairs an empire with a Quest; its static Name is handed to the GameEvent base
 * constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestUpdated : GameEvent
{
    public EventQuestUpdated(Empire empire, Quest quest) : base(empire, Name)
	{
		this.Quest = quest;
	}

	public static StaticString Name = new StaticString("EventQuestUpdated");

	public Quest Quest { get; private set; }
}
