/*
 * Game event that pairs an empire with a Quest and passes its static Name to the GameEvent base
 * constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestComplete : GameEvent
{
    public EventQuestComplete(Empire empire, Quest quest) : base(empire, Name)
	{
		this.Quest = quest;
	}

	public static StaticString Name = new StaticString("EventQuestComplete");

	public Quest Quest { get; private set; }
}
