/// <summary>
/// Pairs the battle phase currently running with the RoundReport for one round update.
/// </summary>
public class BattleRoundUpdateEventArgs
{
    public BattleRoundUpdateEventArgs(BattlePhase currentbattlephase, RoundReport report)
    {
        this.Currentbattlephase = currentbattlephase;
        this.Report = report;
    }

    public BattlePhase Currentbattlephase;
    public RoundReport Report;
}
