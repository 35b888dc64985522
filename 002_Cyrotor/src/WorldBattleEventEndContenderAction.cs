/// <summary>
/// Ends a contender-driven action for its unit. One Execute asks the director to deactivate the
/// unit driven by the contender action, then clears NeedExecution, after which IsFinished is true.
/// </summary>
public class WorldBattleEventEndContenderAction : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventEndContenderAction(WorldBattleUnit context, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.BattleDirector = battleDirector;
    }

    public override bool IsFinished
    {
        get
        {
            if (this.NeedExecution)
            {
                return false;
            }
            return true;
        }
    }

    public override void Execute()
    {
        this.BattleDirector.DeactivateUnitDrivenByContenderAction(this.Context);
        this.NeedExecution = false;
    }
}
