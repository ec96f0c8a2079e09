/*
 * Describes an empire's quest failure as a game event, holding the quest and the failed step's
 * rank, both fixed once the constructor sets them.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventQuestFailed : GameEvent
{
	/// <summary>
	/// failedStepRank identifies which step failed.
	/// </summary>
	public EventQuestFailed(Empire empire, Quest quest, int failedStepRank) : base(empire, Name)
	{
		this.Quest = quest;
		this.FailedStepRank = failedStepRank;
	}

	/// <summary>
	/// Static, and passed to the base constructor as the name of each event of this kind.
	/// </summary>
	public static StaticString Name = new StaticString("EventQuestFailed");

	public Quest Quest { get; private set; }

	public int FailedStepRank { get; private set; }
}
