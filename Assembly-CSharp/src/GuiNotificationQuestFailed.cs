/*
 * Notification for a failed quest. Quests tagged hidden are refused; for all others the quest and
 * the rank of the failed step are stored before base.LoadEvent runs.
 */
using System;
using Cyrotor.Unity.Event;

public class GuiNotificationQuestFailed : GuiNotificationQuest
{
	public int FailedStepRank { get; private set; }

	public override bool LoadEvent(Event notification)
	{
		if (notification is EventQuestFailed)
		{
			EventQuestFailed eventQuestFailed = notification as EventQuestFailed;
			if (eventQuestFailed.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			this.Quest = eventQuestFailed.Quest;
			this.FailedStepRank = eventQuestFailed.FailedStepRank;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
