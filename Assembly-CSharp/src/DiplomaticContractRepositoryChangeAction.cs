/// <summary>
/// Kinds of change to the diplomatic contract repository: add, remove, clear or undefined.
/// </summary>
public enum DiplomaticContractRepositoryChangeAction
{
    Add,
    Remove,
    Clear,
    Undefined
}
