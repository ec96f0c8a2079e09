/// <summary>
/// Result of an encounter: still in progress, defeat, draw or victory.
/// </summary>
public enum EncounterResult
{
    BattleIsStillInProgress,
    Defeat,
    Draw,
    Victory
}
