/// <summary>
/// Waits for the director's UnitActivationStart event naming this event's unit. Subscribed in the
/// constructor, the handler marks finished and unsubscribes on the first match, ignoring
/// activations of other units. IsFinished reads only that flag, so it can turn true even before
/// Execute has run.
/// </summary>
public class WorldBattleEventWaitForMyTurn : WorldBattleEvent<WorldBattleUnit>
{
    private bool finished;

    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventWaitForMyTurn(WorldBattleUnit context, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.BattleDirector = battleDirector;
        this.finished = false;
        this.BattleDirector.UnitActivationStart += this.WorldBattleDirection_UnitTurnStart;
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

    private void WorldBattleDirection_UnitTurnStart(object sender, WorldBattleDirectorUnitTurnEventArgs args)
    {
        if (args.BattleUnit == this.Context)
        {
            this.finished = true;
            this.BattleDirector.UnitActivationStart -= this.WorldBattleDirection_UnitTurnStart;
        }
    }
}
