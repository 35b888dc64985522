/// <summary>
/// Assigns a target to a unit. One Execute clears NeedExecution and passes Target to the unit's
/// SetTarget, so the event is finished right after. ToString appends the target unit's name.
/// </summary>
public class WorldBattleEventSetTarget : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleUnit Target { get; set; }

    public WorldBattleEventSetTarget(WorldBattleUnit context, WorldBattleUnit target)
        : base(context)
    {
        this.Target = target;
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
        this.Context.SetTarget(Target);
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += (string)(Target.Unit.Name);
        return result;
    }
}
