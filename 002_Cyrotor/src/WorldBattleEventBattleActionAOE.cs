/*
 * Applies an area-of-effect battle action instruction to its unit in one Execute call, after which
 * IsFinished is true. Hit information is built from the instruction every time, but it is applied
 * here only when the realization method is Instant; other methods only build it.
 */
using Cyrotor;
public class WorldBattleEventBattleActionAOE : WorldBattleEvent<WorldBattleUnit>
{
    public BattleActionAOEInstruction AOEInstruction { get; private set; }

    public WorldBattleEventBattleActionAOE(WorldBattleUnit context, BattleActionAOEInstruction battleActionAOEInstruction)
        : base(context)
    {
        this.AOEInstruction = battleActionAOEInstruction;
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
        // Building must come before applying, since ApplyHitInformationGivenByApplicationMethod
        // acts on the hit information built here.
        this.Context.BuildHitInformation(this.AOEInstruction);
        if (AOEInstruction.RealizationApplicationMethod == BattleEffect.BattleEffectRealizationApplicationMethod.Instant)
        {
            this.Context.ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.Instant);
        }
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += this.AOEInstruction.ToString();
        return result;
    }
}
