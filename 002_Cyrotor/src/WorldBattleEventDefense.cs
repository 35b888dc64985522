/// <summary>
/// Makes a battle unit defend against an attacker. The single Execute clears NeedExecution and
/// posts a change to the defense state, with the attacker first and the defense instruction second,
/// so the event is finished at once. ToString names the attacker's unit.
/// </summary>
public class WorldBattleEventDefense : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleUnit Attacker { get; private set; }
    public UnitActionDefendInstruction DefenseInstruction { get; private set; }

    public WorldBattleEventDefense(WorldBattleUnit context, WorldBattleUnit attacker, UnitActionDefendInstruction defenseInstruction)
        : base(context)
    {
        this.Attacker = attacker;
        this.DefenseInstruction = defenseInstruction;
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
        this.Context.PostStateChange(typeof(WorldBattleUnitState_Defense), new object[] { this.Attacker, this.DefenseInstruction });
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += "against " + (string)(Attacker.Unit.Name);
        return result;
    }
}
