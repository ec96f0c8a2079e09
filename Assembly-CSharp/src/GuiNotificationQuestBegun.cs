/*
 * Notification for a started quest. Quests tagged hidden are refused; for all others the quest is
 * stored before base.LoadEvent runs.
 */
using System;
using Cyrotor.Unity.Event;

public class GuiNotificationQuestBegun : GuiNotificationQuest
{
	public override bool LoadEvent(Event notification)
	{
		if (notification is EventQuestBegun)
		{
			EventQuestBegun eventQuestBegun = notification as EventQuestBegun;
			if (eventQuestBegun.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			this.Quest = eventQuestBegun.Quest;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
