/// <summary>
///This kind of event is used to wait for the end of the death sequence
/// </summary>
public class WorldBattleEventWaitForDeath : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleEventWaitForDeath(WorldBattleUnit context)
        : base(context)
    {
        this.finished = false;
        this.Context.UnitReadyToDie += this.WorldBattleUnit_UnitDie;
    }

    public override bool IsFinished
    {
        get
        {
            // Needs both the death sequence to be over and the ready-to-die event to have fired.
            return !this.NeedExecution && this.finished;
        }
    }

    public override void Execute()
    {
        this.NeedExecution = !this.Context.HasFinishedDeathSequence();
    }

    private void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs args)
    {
        this.finished = true;
        args.DeadUnit.UnitReadyToDie -= this.WorldBattleUnit_UnitDie;
    }
}
