/*
 * Battle effect that gives the target unit the unit battle actions named in its reference list,
 * using the effect's ApplicationMethod, and takes them back on removal. Targets without a unit are
 * ignored both ways, and references that are missing from the database or are not unit actions are
 * skipped.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class BattleEffect_BattleActionUnit : BattleEffect
{
    public BattleEffect_BattleActionUnit()
    {
    }

    /// <summary>
    /// With XmlElement on an array, each repeated BattleActionUnitReference element becomes one
    /// entry rather than being wrapped in a parent element.
    /// </summary>
    [XmlElement("BattleActionUnitReference")]
    public Cyrotor.Unity.Xml.XmlNamedReference[] BattleActionUnitReferences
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

        if (this.BattleActionUnitReferences == null)
        {
            return;
        }

        IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);

        Diagnostics.Assert(database != null);

        for (int index = 0; index < this.BattleActionUnitReferences.Length; index++)
        {
            XmlNamedReference battleActionUnitReference = this.BattleActionUnitReferences[index];

            BattleAction battleAction;
            if (!database.TryGetValue(battleActionUnitReference, out battleAction))
            {
                continue;
            }

            BattleActionUnit battleActionUnit = battleAction as BattleActionUnit;
            if (battleActionUnit == null)
            {
                continue;
            }

            // The same ApplicationMethod is passed on removal, so the grant and the removal match.
            battleEffectContext.Target.Unit.AddBattleAction(battleActionUnit, this.ApplicationMethod);
        }
    }

    public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            throw new ArgumentNullException("battleEffectContext");
        }

        base.RemoveEffect(battleEffectContext, instructionContainer);

        if (battleEffectContext.Target.Unit == null)
        {
            return;
        }

        if (this.BattleActionUnitReferences == null)
        {
            return;
        }

        IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);

        Diagnostics.Assert(database != null);

        for (int index = 0; index < this.BattleActionUnitReferences.Length; index++)
        {
            XmlNamedReference battleActionUnitReference = this.BattleActionUnitReferences[index];

            BattleAction battleAction;
            if (!database.TryGetValue(battleActionUnitReference, out battleAction))
            {
                continue;
            }

            BattleActionUnit battleActionUnit = battleAction as BattleActionUnit;
            if (battleActionUnit == null)
            {
                continue;
            }

            // Mirror of AddBattleAction in ApplyEffect for the same reference and method.
            battleEffectContext.Target.Unit.RemoveBattleAttack(battleActionUnit, this.ApplicationMethod);
        }
    }
}
