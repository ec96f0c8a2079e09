/// <summary>
/// Kinds of change reported for a booster collection: add, remove, clear or undefined.
/// </summary>
public enum BoosterCollectionChangeAction
{
    Add,
    Remove,
    Clear,
    Undefined
}
