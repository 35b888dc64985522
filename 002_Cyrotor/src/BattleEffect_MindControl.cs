/*
 * Battle effect that puts the target unit under mind control on top of the base unit-behavior
 * effect. Applying increments the unit's MindControlCounter and clears the unit's targeting
 * intention; removing decrements the counter. Overlapping applications are therefore counted, e.g.
 * 0, 1, 2 and back to 1 after one removal.
 */
using Cyrotor;
using HighlightingSystem;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class BattleEffect_MindControl : BattleEffect_UnitBehavior
{

    public BattleEffect_MindControl()
    {
        // Uses Override as the application method.
        ApplicationMethod = BattleEffectApplicationMethod.Override;
        MindControlSimulationDescriptorReference = new Cyrotor.Unity.Simulation.SimulationDescriptorReference("UnitActionMindControl");
    }

    public Cyrotor.Unity.Simulation.SimulationDescriptorReference MindControlSimulationDescriptorReference
    {
        get;
        set;
    }

    public override void ApplyEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        // A null context returns quietly here, unlike the other effects, which throw.
        if (battleEffectContext == null)
        {
            return;
        }

        if (battleEffectContext.Target.Unit == null)
        {
            return;
        }

        base.ApplyEffect(battleEffectContext, instructionContainer);

        battleEffectContext.Target.Unit.Refresh(false);
        float counter = battleEffectContext.Target.Unit.GetPropertyValue(SimulationProperties.MindControlCounter);
        // The counter is read after Refresh and raised by one through its base value.
        battleEffectContext.Target.Unit.SetPropertyBaseValue(SimulationProperties.MindControlCounter, counter + 1, false, instructionContainer.ReportInstructions);

        // Clears the unit's targeting intention so it has no target kept from before the control
        // began.
        battleEffectContext.Target.Unit.Contender.SetTargetingIntentionForUnit(battleEffectContext.Target.Unit.UnitGUID, null);
    }

    public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            return;
        }

        // The base removal runs before the unit check, so it happens even for a target without a
        // unit.
        base.RemoveEffect(battleEffectContext, instructionContainer);

        if (battleEffectContext.Target.Unit == null)
        {
            return;
        }

        battleEffectContext.Target.Unit.Refresh(false);
        float counter = battleEffectContext.Target.Unit.GetPropertyValue(SimulationProperties.MindControlCounter);
        // Decrements the counter raised in ApplyEffect.
        battleEffectContext.Target.Unit.SetPropertyBaseValue(SimulationProperties.MindControlCounter, counter - 1, false, instructionContainer.ReportInstructions);
    }
}
