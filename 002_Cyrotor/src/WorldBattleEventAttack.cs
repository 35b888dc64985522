/*
 * Makes a battle unit attack a target. The single Execute clears NeedExecution and posts a change
 * to the attack state, so IsFinished is true as soon as it has run.
 */
using Cyrotor.Unity.Simulation;

public class WorldBattleEventAttack : WorldBattleEvent<WorldBattleUnit>
{
    public UnitActionAttackInstruction AttackInstruction { get; private set; }
    public WorldBattleUnit Target { get; private set; }

    public WorldBattleEventAttack(WorldBattleUnit context, WorldBattleUnit target, UnitActionAttackInstruction attackInstruction)
        : base(context)
    {
        this.Target = target;
        this.AttackInstruction = attackInstruction;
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
        // The state change receives the target first and the attack instruction second; keep this
        // order when changing either side.
        this.Context.PostStateChange(typeof(WorldBattleUnitState_Attack), new object[] { this.Target, this.AttackInstruction });
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += "against " + (string)(Target.Unit.Name);
        return result;
    }
}
