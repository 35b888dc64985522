/// <summary>
/// Marks the start of a unit state. Execute runs once: for the main action it first calls the
/// director's ActivateUnit with false, then passes the state ID to OnUnitStateStart. NeedExecution
/// is cleared only after both calls, so IsFinished turns true afterwards. ToString appends the
/// state ID.
/// </summary>
public class WorldBattleEventBeginUnitState : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleDirector BattleDirector { get; private set; }
    public int StateID { get; private set; }
    public bool IsMainAction { get; private set; }

    public WorldBattleEventBeginUnitState(WorldBattleUnit context, int stateID, bool isMainAction, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.StateID = stateID;
        this.BattleDirector = battleDirector;
        this.IsMainAction = isMainAction;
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
        if (IsMainAction)
        {
            this.BattleDirector.ActivateUnit(this.Context, false);
        }

        this.BattleDirector.OnUnitStateStart(this.StateID);
        this.NeedExecution = false;
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += this.StateID.ToString();
        return result;
    }
}
