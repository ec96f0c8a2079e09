/*
 * Notification for a quest that moves to another step. Quests tagged hidden are refused; for all
 * others the quest, the last completed step and the new step are stored before base.LoadEvent
 * runs.
 */
using System;
using Cyrotor.Unity.Event;

public class GuiNotificationQuestStepChanged : GuiNotificationQuest
{
	public GuiNotificationQuestStepChanged()
	{
	}

	/// <summary>
	/// Both step values are copied from the event unchanged, so they are set only by a load that
	/// passes the hidden-tag check.
	/// </summary>
	public int LastCompletedStep { get; private set; }

	public int NewStep { get; private set; }

	public override bool LoadEvent(Event notification)
	{
		if (notification is EventQuestStepChanged)
		{
			EventQuestStepChanged eventQuestStepChanged = notification as EventQuestStepChanged;
			if (eventQuestStepChanged.Quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
			{
				return false;
			}
			this.Quest = eventQuestStepChanged.Quest;
			this.LastCompletedStep = eventQuestStepChanged.LastCompletedStep;
			this.NewStep = eventQuestStepChanged.NewStep;
			return base.LoadEvent(notification);
		}
		return false;
	}
}
