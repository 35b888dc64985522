/// <summary>
/// Moves a unit along a path by posting a change to the move state with the path, final orientation
/// and total duration. Duration is set once in the constructor at one unit per step, so a 4-step
/// path gives 4; changing DurationPerPathStep later does not update Duration. A null or empty Path
/// makes Execute only finish the event.
/// </summary>
public class WorldBattleEventMove : WorldBattleEvent<WorldBattleUnit>
{
    public float DurationPerPathStep { get; set; }
    public float Duration { get; set; }
    public WorldOrientation FinalOrientation { get; set; }
    public WorldPosition[] Path { get; set; }

    public WorldBattleEventMove(WorldBattleUnit context, WorldPosition[] path)
        : base(context)
    {
        this.Path = path;
        this.FinalOrientation = WorldOrientation.Undefined;
        this.DurationPerPathStep = 1;
        this.Duration = path.Length * this.DurationPerPathStep;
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
        if (this.Path == null || Path.Length == 0)
        {
            return;
        }
        this.Context.PostStateChange(typeof(WorldBattleUnitState_Move), new object[] { this.Path, this.FinalOrientation, this.Duration });
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += "to " + this.Path[this.Path.Length - 1];
        return result;
    }
}
