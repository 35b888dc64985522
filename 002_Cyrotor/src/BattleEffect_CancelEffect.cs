/*
 * Battle effect that interrupts another battle effect running on the target unit, found by name
 * among that unit's battle effect contexts. The interrupted effect ends only if its countdown
 * reports finished after the interruption; a missing name or a missing effect only logs a warning.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

public class BattleEffect_CancelEffect : BattleEffect
{
    public BattleEffect_CancelEffect()
    {
        // This effect type defaults to a Duration of 1.
        this.Duration = 1;
    }

    [XmlAttribute]
    public string EffectToCancel
    {
        get;
        set;
    }

    public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            throw new ArgumentNullException("battleEffectContext");
        }

        if (battleEffectContext.Target.Unit == null)
        {
            return;
        }

        if (this.EffectToCancel == null)
        {
            Diagnostics.LogWarning("There is no EffectToCancel in the BattleEffect_CancelEffect");
            return;
        }

        // Only the first context with a matching name is interrupted, even if several are applied.
        BattleEffectContext effectToCancelContext = battleEffectContext.Target.Unit.BattleEffectContexts.Find(
            (BattleEffectContext context)
            =>
            {
                return context.BattleEffectName == this.EffectToCancel;
            });

        if (effectToCancelContext == null)
        {
            Diagnostics.LogWarning("BattleEffect_CancelEffect cannot cancel {0}: no such effect is applied!", this.EffectToCancel);
            return;
        }

        // Ends the other effect only if its period is finished after the interrupt.
        effectToCancelContext.InterruptBattleEffect(instructionContainer);
    }

    /// <summary>
    /// Nothing was changed on the target directly, so only the base removal runs.
    /// </summary>
    public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            throw new ArgumentNullException("battleEffectContext");
        }

        base.RemoveEffect(battleEffectContext, instructionContainer);
    }
}
