/// <summary>
/// Carries the round report passed to handlers when a battle ends.
/// </summary>
public class BattleEndHandlerArgs
{
    public RoundReport Report;

    public BattleEndHandlerArgs(RoundReport report)
    {
        this.Report = report;
    }
}
