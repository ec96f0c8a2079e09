/*
 * Game event that pairs an empire with a Quest and two step indices, the last completed step and
 * the new step. Both are stored as given, with no check against the quest's steps.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestStepChanged : GameEvent
{
    public EventQuestStepChanged(Empire empire, Quest quest, int lastCompletedStep, int newStep) : base(empire, Name)
	{
		this.Quest = quest;
		this.LastCompletedStep = lastCompletedStep;
		this.NewStep = newStep;
	}

	public static StaticString Name = new StaticString("EventQuestUpdated");

	public Quest Quest { get; private set; }

	public int LastCompletedStep { get; private set; }

	public int NewStep { get; private set; }
}
