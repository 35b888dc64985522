/// <summary>
/// Immutable record of a turn number, a checksum string and a dumping method, all fixed at
/// construction.
/// </summary>
public struct GameDiagnosticsInfo
{
    public readonly int Turn;

    public readonly string Checksum;

    public readonly global::Cyrotor.Unity.Game.DumpingMethod DumpingMethod;

    public GameDiagnosticsInfo(int turn, string checksum, Cyrotor.Unity.Game.DumpingMethod dumpingMethod)
    {
        this.Turn = turn;
        this.Checksum = checksum;
        this.DumpingMethod = dumpingMethod;
    }
}
