/// <summary>
/// Kinds of change to the encounter repository: add, remove, clear or undefined.
/// </summary>
public enum EncounterRepositoryChangeAction
{
    Add,
    Remove,
    Clear,
    Undefined
}
