/// <summary>
/// Counterpart of the begin-state event. One Execute increments the unit's
/// MainStatesDoneThisRoundCount when this is the main action, passes the state ID to the director's
/// OnUnitStateEnd and then clears NeedExecution. The counter is raised before the director call, so
/// it is already updated when OnUnitStateEnd runs. ToString appends the state ID.
/// </summary>
public class WorldBattleEventEndUnitState : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleDirector BattleDirector { get; private set; }
    public int StateID { get; private set; }
    public bool IsMainAction { get; private set; }

    public WorldBattleEventEndUnitState(WorldBattleUnit context, int stateID, bool isMainAction, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.StateID = stateID;
        this.IsMainAction = isMainAction;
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
        if (IsMainAction)
        {
            this.Context.MainStatesDoneThisRoundCount++;
        }

        this.BattleDirector.OnUnitStateEnd(this.StateID);
        this.NeedExecution = false;
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += this.StateID.ToString();
        return result;
    }
}
