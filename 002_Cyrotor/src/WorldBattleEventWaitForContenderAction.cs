/// <summary>
/// Holds its unit until the director raises UnitContenderActionStart for that same unit. The
/// constructor subscribes, and the handler sets finished and unsubscribes only on a matching unit,
/// so events for other units are ignored. Execute only clears NeedExecution, and IsFinished depends
/// only on the event having fired.
/// </summary>
public class WorldBattleEventWaitForContenderAction : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventWaitForContenderAction(WorldBattleUnit context, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.BattleDirector = battleDirector;
        this.finished = false;
        this.BattleDirector.UnitContenderActionStart += this.WorldBattleDirection_UnitContenderActionStart;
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

    private void WorldBattleDirection_UnitContenderActionStart(object sender, WorldBattleDirectorUnitTurnEventArgs args)
    {
        if (args.BattleUnit == this.Context)
        {
            this.finished = true;
            this.BattleDirector.UnitContenderActionStart -= this.WorldBattleDirection_UnitContenderActionStart;
        }
    }
}
