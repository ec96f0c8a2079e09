/*
 * Notification for a completed quest. Quests tagged hidden are refused; for all others the quest
 * is stored before base.LoadEvent runs.
 */
using System;
using Cyrotor.Unity.Event;

public class GuiNotificationQuestComplete : GuiNotificationQuest
{
	public override bool LoadEvent(Event notification)
	{
		if (notification is EventQuestComplete)
		{
			EventQuestComplete eventQuestComplete = notification as EventQuestComplete;
			if (eventQuestComplete.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			this.Quest = eventQuestComplete.Quest;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
