/// <summary>
/// Kinds of change to a contender collection: add, remove, clear or undefined.
/// </summary>
public enum ContenderCollectionChangeAction
{
    Add,
    Remove,
    Clear,
    Undefined
}
