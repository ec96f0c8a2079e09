/*
 * Immutable event data pairing a quest repository change action with the GUID of the affected
 * quest.
 */
using System;

public class QuestRepositoryChangeEventArgs : EventArgs
{
    public QuestRepositoryChangeEventArgs(QuestRepositoryChangeAction action, ulong questGUID)
    {
        this.Action = action;
        this.QuestGUID = questGUID;
    }

    public QuestRepositoryChangeAction Action { get; private set; }

    public ulong QuestGUID { get; private set; }
}
