/// <summary>
/// Runs a subclass's analysis of a unit's battle data, then refreshes every modifier so the new
/// boosts reach each modifier's Value.
/// </summary>
public abstract class AfterBattleAnalyzer
{
    public void Analyze(AfterBattleData afterBattleData)
    {
        DoAnalyze(afterBattleData);

        for (int i = 0; i < afterBattleData.Modifiers.Length; i++)
            afterBattleData.Modifiers[i].RefreshValue();
    }

    protected abstract void DoAnalyze(AfterBattleData afterBattleData);
}
