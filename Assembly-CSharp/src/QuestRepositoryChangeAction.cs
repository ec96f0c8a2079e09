/// <summary>
/// The kinds of change made to a quest repository, with Undefined last.
/// </summary>
public enum QuestRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
