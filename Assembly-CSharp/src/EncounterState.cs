/// <summary>
/// Encounter states, from Invalid and Setup through deployment and battle to reporting and ended.
/// </summary>
public enum EncounterState
{
    Invalid,
    Setup,
    Deployment,
    BattleIsPending,
    BattleIsInProgress,
    BattleIsReporting,
    BattleHasEnded
}
