/// <summary>
/// Waits until the director raises UnitsReadyForNextRound. The constructor subscribes, and the
/// first such event sets finished and unsubscribes. Execute only clears NeedExecution, which
/// IsFinished does not read, so finishing depends only on that event.
/// </summary>
public class WorldBattleEventWaitForEndRound : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventWaitForEndRound(WorldBattleUnit context, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.BattleDirector = battleDirector;
        this.finished = false;
        this.BattleDirector.UnitsReadyForNextRound += this.WorldBattleDirection_UnitsReadyForNextRound;
    }

    public override bool IsFinished
    {
        get
        {
            return this.finished;
        }
    }

    public override void Execute()
    {
        this.NeedExecution = false;
    }

    private void WorldBattleDirection_UnitsReadyForNextRound(object sender, System.EventArgs args)
    {
        this.finished = true;
        this.BattleDirector.UnitsReadyForNextRound -= this.WorldBattleDirection_UnitsReadyForNextRound;
    }
}
