public enum ContenderEncounterOptionChoice
{
    Simulated,
    Manual,
    Retreat
}
