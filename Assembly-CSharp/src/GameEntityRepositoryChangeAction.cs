/// <summary>
/// Kinds of change to the game entity repository: add, remove, clear or undefined.
/// </summary>
public enum GameEntityRepositoryChangeAction
{
    Add,
    Remove,
    Clear,
    Undefined
}
