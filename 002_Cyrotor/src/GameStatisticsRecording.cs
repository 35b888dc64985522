/// <summary>
/// A Snapshot used as a recording root, with a default name.
/// </summary>
public class GameStatisticsRecording : Snapshot
{
    public GameStatisticsRecording()
        : base("GameStatisticsRecording")
    { }

    public GameStatisticsRecording(string name)
        : base(name)
    { }
}
