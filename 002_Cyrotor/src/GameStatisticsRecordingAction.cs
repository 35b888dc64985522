/// <summary>
/// Starts or stops the recording of game statistics.
/// </summary>
public enum GameStatisticsRecordingAction
{
	Start,
	Stop
}
