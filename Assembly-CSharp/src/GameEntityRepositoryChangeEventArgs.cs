/*
 * Event data naming a repository change action and the raw GUID of the affected entity, both fixed
 * at construction.
 */
using System;

public class GameEntityRepositoryChangeEventArgs : EventArgs
{
	public GameEntityRepositoryChangeAction Action
	{
		get;
		private set;
	}

	public ulong GameEntityGuid
	{
		get;
		private set;
	}

	public GameEntityRepositoryChangeEventArgs(GameEntityRepositoryChangeAction action, ulong gameEntityGuid)
	{
		Action = action;
		GameEntityGuid = gameEntityGuid;
	}
}
