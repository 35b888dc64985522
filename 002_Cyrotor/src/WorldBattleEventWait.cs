/// <summary>
/// This kind of event is used to make a unit wait for a while.
/// </summary>
public class WorldBattleEventWait : WorldBattleEvent<WorldBattleUnit>
{
    public float Duration { get; set; }

    public WorldBattleEventWait(WorldBattleUnit context)
        : base(context)
    {
        // Defaults to one; set Duration before Execute to change the wait.
        this.Duration = 1f;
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
        this.NeedExecution = false;
        this.Context.PostStateChange(typeof(WorldBattleUnitState_Wait), new object[] { this.Duration });
    }
}
