/*
 * Event data carrying the quest whose journal entry changed.
 */
using System;

public class QuestJournalChangeEventArgs : EventArgs
{
	public QuestJournalChangeEventArgs(Quest quest)
	{
		this.Quest = quest;
	}

	public Quest Quest
	{
		get;
		private set;
	}
}
