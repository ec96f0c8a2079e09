/// <summary>
/// Four encounter choices; Simulated has value 0, the default when unset.
/// </summary>
public enum ContenderEncounterOptionChoice
{
    Simulated,
    Manual,
    Retreat,
    Abstaining
}
