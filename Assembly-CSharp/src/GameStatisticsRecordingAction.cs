/// <summary>
/// Recording action for game statistics: start or stop.
/// </summary>
public enum GameStatisticsRecordingAction
{
    Start,
    Stop
}
