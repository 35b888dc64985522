/*
 * Plays one battle effect update from a unit onto a target in a single Execute call. The director
 * is notified for start and end visuals. Hit information is built toward the target unless the
 * effect has finished or the update is a repeated one for a non-cumulable effect. When the
 * realization method is Instant, the hits are applied right after they are built.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class WorldBattleEventBattleEffect : WorldBattleEvent<WorldBattleUnit>
{
    public BattleEffectUpdateInstruction BattleEffectInstruction { get; private set; }
    public WorldBattleUnit Target { get; private set; }
    public WorldBattleDirector BattleDirector { get; private set; }

    public WorldBattleEventBattleEffect(WorldBattleUnit context, WorldBattleUnit target, BattleEffectUpdateInstruction battleEffectUpdateInstruction, WorldBattleDirector battleDirector)
        : base(context)
    {
        this.BattleEffectInstruction = battleEffectUpdateInstruction;
        this.Target = target;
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
        this.NeedExecution = false;

        // The start visual is sent before the finished check, so an effect that begins and
        // finishes in one update still gets its start notification.
        if (this.BattleEffectInstruction.IsBeginning)
        {
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(this.Context, this.Target, Alteration.Events.BattleActionStart, this.BattleEffectInstruction.BattleEffectName, BattleEffectInstruction);
        }

        // A finished effect only gets its end notification and builds no hits, even when it also
        // began in this update.
        if (BattleEffectInstruction.BattleEffectState == BattleEffect.State.Finished)
        {
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(this.Context, this.Target, Alteration.Events.BattleActionEnd, this.BattleEffectInstruction.BattleEffectName, BattleEffectInstruction);
            return;
        }
        else if (!BattleEffectInstruction.IsBeginning && !BattleEffectInstruction.IsCumulable)
        {
            return;
        }

        // Hit information is built against Target, not Context, unlike the area-of-effect event.
        this.Context.BuildHitInformation(this.Target, this.BattleEffectInstruction);
        if (BattleEffectInstruction.RealizationApplicationMethod == BattleEffect.BattleEffectRealizationApplicationMethod.Instant)
        {
            this.Context.ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.Instant);
        }
    }

    public override string ToString()
    {
        string result = base.ToString();
        result += this.BattleEffectInstruction.ToString();
        return result;
    }
}
