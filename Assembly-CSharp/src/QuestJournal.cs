/*
 * Keeps quests in three lists keyed by progress state (in progress, completed, failed) and tracks
 * one visible in-progress quest as the active one. Register files a new quest under its current
 * state and makes it active when none is set. Complete moves a finished or failed quest to its new
 * list and, if that quest was active, picks another one. Change reports these moves and
 * ActiveQuestChange reports a new active quest. Saving writes the active quest's GUID and one
 * element per state, and loading rebuilds the lists and finds the active quest again by that GUID.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class QuestJournal : IXmlSerializable
{
	#region events
	public event EventHandler<QuestJournalChangeEventArgs> ActiveQuestChange;

	public event EventHandler<QuestJournalChangeEventArgs> Change;
	#endregion


	/// <summary>
	/// Only these three states get a list, so the indexer and Read return null for Unstarted, and
	/// the direct lookups in Register and Complete always find a list.
	/// </summary>
	public QuestJournal()
	{
		quests = new Dictionary<QuestState, List<Quest>>();
		quests.Add(QuestState.Completed, new List<Quest>());
		quests.Add(QuestState.Failed, new List<Quest>());
		quests.Add(QuestState.InProgress, new List<Quest>());
	}

	#region properties
	public Quest ActiveQuest
	{
		get { return activeQuest; }
		set { 
			// A quest that is not in progress is ignored without notice, while null is accepted
			// and clears the active quest; the event fires only on a real change.
			if (activeQuest != value) 
			{ 
				if (value != null && value.QuestState != QuestState.InProgress) 
				{ 
					return; 
				} 
				activeQuest = value; 
				OnActiveQuestChange(new QuestJournalChangeEventArgs(activeQuest)); 
			} 
		}
	}

	public ReadOnlyCollection<Quest> this [QuestState questState]
	{
		get
		{
			List<Quest> subJournal;
			if (quests.TryGetValue(questState, out subJournal)) 
			{
				return subJournal.AsReadOnly();
			}
			return null;
		}
	}
	#endregion

	#region public methods
	/// <summary>
	/// Same lookup as the indexer; the read-only view still reflects later changes to the
	/// underlying list.
	/// </summary>
	public ReadOnlyCollection<Quest> Read(QuestState questState)
	{
		List<Quest> subJournal;
		if (quests.TryGetValue(questState, out subJournal))
		{
			return subJournal.AsReadOnly();
		}
		return null;
	}

	public void Register(Quest quest)
	{
		if (quest == null)
		{
			throw new ArgumentNullException("quest");
		}

		switch (quest.QuestState)
		{
			case QuestState.InProgress:
			case QuestState.Completed:
			case QuestState.Failed:
				// Duplicates are matched by GUID across all three lists, not by reference, so a
				// second object for a quest already filed in any state is dropped with no event.
				foreach (KeyValuePair<QuestState, List<Quest>> pair in this.quests)
				{
					if (pair.Value.Exists(delegate(Quest iterator) { return iterator.GUID == quest.GUID; }))
					{
						return;
					}
				}
				List<Quest> subJournal = quests[quest.QuestState];
				if (!subJournal.Contains(quest))
				{
					OnChange(new QuestJournalChangeEventArgs(quest));
					subJournal.Add(quest);
					// A quest tagged hidden never becomes active here, and an active quest that is
					// already set is never replaced by a new one.
					if (ActiveQuest == null && !quest.QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
					{
						ActiveQuest = quest;
					}
				}
				break;
			case QuestState.Unstarted:
				break;
		}
	}

	public void Complete(Quest quest)
	{
		if (quest == null)
		{
			throw new ArgumentNullException("quest");
		}
		switch (quest.QuestState)
		{
			case QuestState.Completed:
			case QuestState.Failed:
				List<Quest> journal = quests[QuestState.InProgress];
				// Takes the quest out of every list that holds one with its GUID before filing it
				// under its new state.
				foreach (KeyValuePair<QuestState, List<Quest>> pair in this.quests)
				{
					if (pair.Value.Exists(delegate(Quest iterator) { return iterator.GUID == quest.GUID; }))
					{
						pair.Value.Remove(quest);
						continue;
					}
				}

				journal = this.quests[quest.QuestState];
				journal.Add(quest);
				OnChange(new QuestJournalChangeEventArgs(quest));
				if (quest == ActiveQuest)
				{
					List<Quest> newActiveQuests = this.quests[QuestState.InProgress];
					if (newActiveQuests.Count > 0)
					{
						Quest work = null;
						// Walks from the end, so the most recently filed visible quest wins; with
						// [A, B hidden, C] it picks C, and with [A, B hidden] it picks A. If every
						// quest is hidden, work stays null and the active quest is cleared.
						for (int i = newActiveQuests.Count - 1; i >= 0; i--)
						{
							if (!newActiveQuests[i].QuestDefinition.Tags.Contains(QuestDefinition.TagHidden))
							{
								work = newActiveQuests[i];
								break;
							}
						}
						ActiveQuest = work;
					}
					else 
					{
						ActiveQuest = null;
					}
				}
				break;
			// Unstarted and in-progress quests are left where they are, so Complete only acts once
			// the quest's state has moved on.
			case QuestState.Unstarted:
				break;
			case QuestState.InProgress:
				break;
		}
	}

	#region ISerializable implementation
	public virtual void ReadXml(XmlReader reader)
	{
		// The attribute belongs to the journal element itself, so it must be read before
		// ReadStartElement moves past it.
		ulong activeQuestGUID = reader.GetAttribute<ulong>("ActiveQuestGUID");
		reader.ReadStartElement();
		foreach (KeyValuePair<QuestState, List<Quest>> j in this.quests)
		{
			List<Quest> subJournal = j.Value;
			// The lists are cleared rather than replaced, so all three state keys stay present.
			subJournal.Clear();
		}
		while (reader.IsStartElement())
		{
			string name = reader.Reader.Name;
			int count = reader.GetAttribute<int>("Count");
			try
			{
				// The element name is the state's enum name as WriteXml writes it; an unknown name
				// makes Enum.Parse throw and the load fails.
				QuestState questState = (QuestState)Enum.Parse(typeof(QuestState), name);
				reader.ReadStartElement();
				for (int i = 0; i < count; i++)
				{
					Quest quest = reader.ReadElementSerializable<Quest>();
					List<Quest> subJournal;
					// Each quest is filed by its own saved state, not by the element it sat in,
					// and a quest whose state has no list is dropped.
					if (this.quests.TryGetValue(quest.QuestState, out subJournal))
					{
						subJournal.Add(quest);
					}
				}
				reader.ReadEndElement(name);
			}
			catch
			{
				throw;
			}
		}

		// Sets the field directly, so no ActiveQuestChange is raised while loading. A saved GUID
		// of zero, or one that matches no in-progress quest, leaves no active quest.
		this.activeQuest = null;
		if (activeQuestGUID != (ulong)0)
		{
			this.activeQuest = this.quests[QuestState.InProgress].FirstOrDefault(delegate(Quest match) { return activeQuestGUID == (ulong)match.GUID; });
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		// Written only when a quest is active, and before any child element, because attributes
		// must come before content.
		if (ActiveQuest != null)
		{
			writer.WriteAttributeString<ulong>("ActiveQuestGUID", (ulong)ActiveQuest.GUID);
		}
		foreach (KeyValuePair<QuestState, List<Quest>> pair in this.quests)
		{
			writer.WriteStartElement(pair.Key.ToString());
			List<Quest> quests = pair.Value;
			// ReadXml uses this count to know how many quest elements follow inside each state
			// element.
			writer.WriteAttributeString<int>("Count", quests.Count);
			foreach (Quest quest in quests)
			{
				IXmlSerializable serializable = quest;
				writer.WriteElementSerializable<IXmlSerializable>(ref serializable);
			}
			writer.WriteEndElement();
		}
	}
	#endregion
	#endregion

	#region private methods
	private void OnActiveQuestChange(QuestJournalChangeEventArgs e)
	{
		if (this.ActiveQuestChange != null)
		{
			this.ActiveQuestChange(this, e);
		}
	}

	private void OnChange(QuestJournalChangeEventArgs e)
	{
		if (this.Change != null)
		{
			this.Change(this, e);
		}
	}
	#endregion

	private Quest activeQuest = null;
	private Dictionary<QuestState, List<Quest>> quests = null;
}
