/*
 * Battle effect that places the ground battle actions named in its reference list. With no unit on
 * the target, each action is added to the simulation at the target's position; with a unit, it is
 * attached to that unit. ApplyEffect and RemoveEffect walk the same list with the same checks and
 * do mirror operations, so a removal undoes what the matching apply added as long as the
 * references and target are unchanged.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.View;
using System;
using System.Xml.Serialization;

public class BattleEffect_BattleActionGround : BattleEffect
{
    public BattleEffect_BattleActionGround()
    {
        // This effect type defaults to a Duration of 1.
        this.Duration = 1;
    }

    [XmlElement("BattleActionGroundReferences")]
    public Cyrotor.Unity.Xml.XmlNamedReference[] BattleActionGroundReferences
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

        // A unitless target must have a valid position; a target with a unit is used without
        // checking its position.
        if (battleEffectContext.Target.Unit == null)
        {
            if (battleEffectContext.Target.DynamicPosition.IsValid == false)
            {
                return;
            }
        }

        if (this.BattleActionGroundReferences == null)
        {
            return;
        }

        IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);

        Diagnostics.Assert(database != null);

        for (int index = 0; index < this.BattleActionGroundReferences.Length; index++)
        {
            Cyrotor.Unity.Xml.XmlNamedReference battleActionUnitReference = this.BattleActionGroundReferences[index];

            BattleAction battleAction;
            // References missing from the BattleAction database are skipped silently.
            if (!database.TryGetValue(battleActionUnitReference, out battleAction))
            {
                continue;
            }

            // Only ground battle actions are used; other kinds of battle action are ignored.
            BattleActionGround battleActionGround = battleAction as BattleActionGround;
            if (battleActionGround == null)
            {
                continue;
            }

            if (battleEffectContext.Target.Unit == null)
            {
                //Ground battle action has no unit target in the battle effect object
                battleEffectContext.Simulation.AddGroundAction(battleActionGround, battleEffectContext.Target.DynamicPosition, null);
            }
            else
            {
                //Ground battle action has a unit target in the battle effect object
                battleEffectContext.Target.Unit.AddBattleActionGround(battleActionGround);
            }
        }
    }

    public override void RemoveEffect(BattleEffectContext battleEffectContext, IInstructionContainer instructionContainer)
    {
        if (battleEffectContext == null)
        {
            throw new ArgumentNullException("battleEffectContext");
        }

        // The base removal runs first, before the target checks that may return early.
        base.RemoveEffect(battleEffectContext, instructionContainer);

        if (battleEffectContext.Target.Unit == null)
        {
            if (battleEffectContext.Target.DynamicPosition.IsValid == false)
            {
                return;
            }
        }

        if (this.BattleActionGroundReferences == null)
        {
            return;
        }

        IDatabase<BattleAction> database = Databases.GetDatabase<BattleAction>(false);

        Diagnostics.Assert(database != null);

        for (int index = 0; index < this.BattleActionGroundReferences.Length; index++)
        {
            Cyrotor.Unity.Xml.XmlNamedReference battleActionUnitReference = this.BattleActionGroundReferences[index];

            BattleAction battleAction;
            if (!database.TryGetValue(battleActionUnitReference, out battleAction))
            {
                continue;
            }

            BattleActionGround battleActionGround = battleAction as BattleActionGround;
            if (battleActionGround == null)
            {
                continue;
            }

            // Same branch choice as ApplyEffect, so the action is removed from where it was added.
            if (battleEffectContext.Target.Unit == null)
            {
                battleEffectContext.Simulation.RemoveGroundAction(battleActionGround, battleEffectContext.Target.DynamicPosition, null);
            }
            else
            {
                battleEffectContext.Target.Unit.RemoveBattleActionGround(battleActionGround);
            }
        }
    }
}
