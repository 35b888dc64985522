/*
 * Tracks the battle effects applied to one battle target and drives each one through its lifetime.
 * BattleEffectController keeps one BattleEffectContext per running effect. A non-cumulable effect
 * is merged into an existing context of the same name instead of getting a new one. Each context
 * holds an ActivePeriod countdown and a state that goes from Disable to Enable on Execute, to
 * InProgress on its first UpdateEffect, and to Finished when the period ends or the effect is
 * released. Every update builds a BattleEffectUpdateInstruction, calls the effect's ApplyEffect or
 * RemoveEffect as the state requires, and reports the instruction; finishing raises an event the
 * controller uses to drop the context.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using ExtensionMethods;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State of one application of a battle effect on one target: who started it, the countdown, the
/// freeze flag and the once-per-round guard on the countdown.
/// </summary>
public class BattleEffectContext
{
    /// <summary>
    /// Its UnitGUID identifies every update instruction this context reports, so it must be
    /// non-null.
    /// </summary>
    private readonly BattleSimulationUnit activator;
    /// <summary>
    /// May be null; when set, its ability level for the battle action is written into each update
    /// instruction.
    /// </summary>
    private readonly BattleSimulationUnit initiator;
    private readonly BattleSimulationTarget target;
    /// <summary>
    /// Replaced on Reset together with the effect, so the latest merged application's action
    /// context is the one reported.
    /// </summary>
    private BattleActionContext battleActionContext;
    /// <summary>
    /// Null until Execute or Reset creates it, so Execute must come before any round or interrupt
    /// call.
    /// </summary>
    private ActivePeriod activeDurationPeriod;
    private BattleEffect battleEffect;
    /// <summary>
    /// While true the countdown is not advanced; it is recomputed at construction and on Reset from
    /// the kind of battle action.
    /// </summary>
    private bool isFrozen;
    /// <summary>
    /// Cleared in OnRoundStart and set after each tick, so the period counts at most once per round
    /// even if both SetIsFrozen(false) and OnRoundEnd try to tick it.
    /// </summary>
    private bool hasBeenUpdatedThisRound;

    /// <summary>
    /// Raised from UpdateEffect only on the step from InProgress to Finished; the controller
    /// removes the context from its list in response.
    /// </summary>
    public event EventHandler BattleEffectContextFinished;

    public BattleEffectContext(BattleSimulationUnit initiator, BattleSimulationUnit activator, BattleSimulationTarget target, BattleEffect battleEffect, BattleSimulation battleSimulation, BattleActionContext actionContext)
    {
        if (battleEffect == null)
            throw new ArgumentNullException("battleEffect");

        this.battleEffect = battleEffect;
        this.initiator = initiator;
        this.activator = activator;
        this.target = target;
        this.State = BattleEffect.State.Disable;
        this.Simulation = battleSimulation;
        this.battleActionContext = actionContext;
        // Depends on battleActionContext, so it must run after that field is assigned.
        this.isFrozen = this.MustBeFrozenAtInit();
    }

    public BattleActionContext CurrentBattleActionContext
    {
        get
        {
            return this.battleActionContext;
        }
    }

    public BattleEffect CurrentBattleEffect
    {
        get
        {
            return this.battleEffect;
        }
    }

    /// <summary>
    /// Free slot for an effect to keep what it needs to undo itself; ChangeSealedPropertyValue
    /// stores its delta or the replaced value here for RemoveEffect.
    /// </summary>
    public object BattleEffectContextData
    {
        get;
        set;
    }

    public StaticString BattleEffectName
    {
        get
        {
            Diagnostics.Assert(this.battleEffect != null);
            return this.battleEffect.Name;
        }
    }

    public BattleSimulationUnit Initiator
    {
        get
        {
            return this.initiator;
        }
    }

    public bool IsCumulable
    {
        get
        {
            return this.battleEffect.IsCumulable;
        }
    }

    public BattleSimulation Simulation
    {
        get;
        private set;
    }

    public BattleEffect.State State
    {
        get;
        private set;
    }

    public BattleSimulationTarget Target
    {
        get
        {
            return this.target;
        }
    }

    /// <summary>
    /// Starts the effect: builds a fresh countdown from the effect's DurationPeriod and runs the
    /// first update, which applies the effect as a beginning.
    /// </summary>
    public void Execute(IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.battleEffect != null);
        BattlePeriod battlePeriod = this.battleEffect.DurationPeriod;
        this.activeDurationPeriod = new ActivePeriod(this, battlePeriod, 0);
        this.State = BattleEffect.State.Enable;
        this.UpdateEffect(instructionContainer);
    }

    /// <summary>
    /// Interrupts the countdown, but updates only if the period then reports finished; otherwise
    /// the effect keeps running until a later check.
    /// </summary>
    public void InterruptBattleEffect(IInstructionContainer instructionContainer)
    {
        this.activeDurationPeriod.InterruptPeriod();

        if (this.activeDurationPeriod.IsFinished)
            this.UpdateEffect(instructionContainer);
    }

    public void OnBattleEffectContextFinished()
    {
        if (this.BattleEffectContextFinished != null)
        {
            this.BattleEffectContextFinished(this, new EventArgs());
        }
    }

    /// <summary>
    /// Only resets the round guard; the controller calls UpdateEffect right after this, so the
    /// effect is applied again at each round start.
    /// </summary>
    public void OnRoundStart(IInstructionContainer instructionContainer)
    {
        this.hasBeenUpdatedThisRound = false;
    }

    /// <summary>
    /// Ticks the countdown, then updates only if it has run out, so an effect normally ends at a
    /// round end.
    /// </summary>
    public void OnRoundEnd(IInstructionContainer instructionContainer)
    {
        this.UpdateActivePeriod();

        if (this.activeDurationPeriod.IsFinished)
            this.UpdateEffect(instructionContainer);
    }

    /// <summary>
    /// Forces Finished directly, so UpdateEffect skips the InProgress-to-Finished step and does not
    /// raise the finished event from this path; a permanent effect is still removed.
    /// </summary>
    public void ReleaseBattleEffect(IInstructionContainer instructionContainer)
    {
        this.State = BattleEffect.State.Finished;
        this.UpdateEffect(instructionContainer);
    }

    /// <summary>
    /// Merges a new application of the same-named effect into this context: the countdown restarts
    /// from the new effect's period whatever was left of the old one.
    /// </summary>
    public void Reset(BattleEffect newBattleEffect, IInstructionContainer instructionContainer, BattleActionContext newContext)
    {
        if (newBattleEffect == null)
            throw new ArgumentNullException("newBattleEffect");

        Diagnostics.Assert(this.battleEffect != null);
        Diagnostics.Assert(newBattleEffect.Name == this.battleEffect.Name);

        BattlePeriod battlePeriod = newBattleEffect.DurationPeriod;
        this.activeDurationPeriod = new ActivePeriod(this, battlePeriod, 0);

        // A finished context becomes a beginning again (IsBeginning, starting duration, no removal
        // first); one still InProgress stays so, and a permanent effect is then removed and
        // reapplied.
        if (this.State == BattleEffect.State.Finished)
            this.State = BattleEffect.State.Enable;

        // Replaced before UpdateEffect, so both RemoveEffect and ApplyEffect run on the new effect
        // object, with any context data left by the previous apply.
        this.battleEffect = newBattleEffect;
        this.battleActionContext = newContext;
        this.isFrozen = this.MustBeFrozenAtInit();
        this.UpdateEffect(instructionContainer);
    }

    /// <summary>
    /// Only the change from frozen to unfrozen ticks the countdown and may end the effect; freezing
    /// or setting the same value just stores it.
    /// </summary>
    public void SetIsFrozen(bool frozen, IInstructionContainer instructionContainer)
    {
        bool preiousValue = this.isFrozen;
        this.isFrozen = frozen;
        if (frozen == false && preiousValue != frozen)
        {
            this.UpdateActivePeriod();
            if (this.activeDurationPeriod.IsFinished)
                this.UpdateEffect(instructionContainer);
        }
    }

    /// <summary>
    /// The one place that advances the state and applies or removes the effect. A non-permanent
    /// effect gets ApplyEffect on every update while InProgress, e.g. at each round start; a
    /// permanent one is applied on the first update, removed and reapplied on later ones, and
    /// removed on the final one.
    /// </summary>
    public void UpdateEffect(IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.State != BattleEffect.State.Disable, "Execute function must be call before OnRoundStart.");
        Diagnostics.Assert(this.battleEffect != null);

        BattleEffectUpdateInstruction battleEffectUpdateInstruction = new BattleEffectUpdateInstruction(this.activator.UnitGUID);
        battleEffectUpdateInstruction.BattleEffectName = this.BattleEffectName;
        battleEffectUpdateInstruction.BattleActionName = this.battleActionContext.BattleAction.Name;
        // -1 is kept when there is no initiator.
        battleEffectUpdateInstruction.UnitAbilityLevel = -1;
        // A ground target has no unit, so GameEntityGUID.Zero is reported instead.
        battleEffectUpdateInstruction.TargetGUID = this.target.Unit == null ? GameEntityGUID.Zero : this.target.Unit.UnitGUID;
        battleEffectUpdateInstruction.TargetWorldPosition = target.DynamicPosition;
        battleEffectUpdateInstruction.RoundDuration = this.activeDurationPeriod.Period.RoundDuration;
        battleEffectUpdateInstruction.RemainingRound = this.activeDurationPeriod.RemainingRound;
        battleEffectUpdateInstruction.IsCumulable = this.IsCumulable;
        battleEffectUpdateInstruction.RealizationApplicationMethod = this.battleEffect.RealizationApplicationMethod;
        battleEffectUpdateInstruction.RealizationApplicationData = this.battleEffect.RealizationApplicationData;
        battleEffectUpdateInstruction.RealizationApplicationIgnoreTarget = this.battleEffect.RealizationApplicationIgnoreTarget;
        if (this.Initiator != null)
        {
            StaticString staticString;
            int abilityLevel;
            this.initiator.Unit.FindUnitAbilityFromBattleActionName(this.battleActionContext.BattleAction.Name, out staticString, out abilityLevel);
            battleEffectUpdateInstruction.UnitAbilityLevel = abilityLevel;
        }

        // These blocks are sequential, not else-if: if the period has already run out, one call
        // goes Enable, InProgress, Finished, and since IsBeginning is set nothing is removed or
        // applied.
        if (this.State == BattleEffect.State.Enable)
        {
            battleEffectUpdateInstruction.IsBeginning = true;
            battleEffectUpdateInstruction.RealizationForcedDuration = this.battleEffect.RealizationStartingDuration;
            this.State = BattleEffect.State.InProgress;
        }

        if (this.State == BattleEffect.State.InProgress && this.activeDurationPeriod.IsFinished)
        {
            this.State = BattleEffect.State.Finished;
            this.OnBattleEffectContextFinished();
        }

        if (this.State == BattleEffect.State.Finished)
        {
            // Removal is skipped on the beginning update because nothing was applied yet.
            if (!battleEffectUpdateInstruction.IsBeginning && this.battleEffect.IsPermanentEffect)
                this.battleEffect.RemoveEffect(this, battleEffectUpdateInstruction);

            // Overwrites the starting duration when the effect begins and ends in the same call.
            battleEffectUpdateInstruction.RealizationForcedDuration = this.battleEffect.RealizationEndingDuration;
        }

        if (this.State == BattleEffect.State.InProgress)
        {
            // A permanent effect is undone before being reapplied, so its change does not pile up
            // across updates.
            if (!battleEffectUpdateInstruction.IsBeginning && this.battleEffect.IsPermanentEffect)
                this.battleEffect.RemoveEffect(this, battleEffectUpdateInstruction);

            this.battleEffect.ApplyEffect(this, battleEffectUpdateInstruction);
        }

        // Written last so the report carries the state reached in this call.
        battleEffectUpdateInstruction.BattleEffectState = this.State;
        if (instructionContainer != null)
            instructionContainer.ReportInstruction(battleEffectUpdateInstruction);
    }

    private bool MustBeFrozenAtInit()
    {
        // Frozen only for a ground battle action; a null action context means not frozen.
        return this.battleActionContext != null && this.battleActionContext.BattleAction as BattleActionGround != null;
    }

    /// <summary>
    /// Advances the countdown by one through the period's OnRoundStart, unless frozen or already
    /// ticked this round.
    /// </summary>
    private void UpdateActivePeriod()
    {
        if (this.isFrozen || this.hasBeenUpdatedThisRound == true)
        {
            return; // the countdown is frozen or the period has already been updated this round
        }

        if (this.activeDurationPeriod == null)
        {
            Diagnostics.LogError("There is no action duration period in the battle effect context.");
            return; // no active period found
        }

        activeDurationPeriod.OnRoundStart();
        this.hasBeenUpdatedThisRound = true;
    }
}

/// <summary>
/// Owns the contexts of all battle effects on one target and routes round, death and release events
/// to them.
/// </summary>
public class BattleEffectController
{
    private readonly BattleSimulationTarget target;
    /// <summary>
    /// Entries are added by Execute and removed when a context raises its finished event.
    /// </summary>
    private readonly List<BattleEffectContext> battleEffects = new List<BattleEffectContext>();

    public BattleEffectController(BattleSimulationTarget target, BattleSimulation battleSimulation)
    {
        this.target = target;
        this.Simulation = battleSimulation;
    }

    public BattleSimulation Simulation
    {
        get;
        private set;
    }

    /// <summary>
    /// Starts a new effect on the target or merges it into a running non-cumulable context with the
    /// same name.
    /// </summary>
    public void Execute(BattleEffect battleEffect, BattleSimulationUnit initiator, BattleSimulationUnit activator,
        IInstructionContainer instructionContainer, BattleActionContext actionContext)
    {
        if (battleEffect == null)
            throw new ArgumentNullException("battleEffect");

        Diagnostics.Assert(this.battleEffects != null);

        // Tests the existing context's IsCumulable, not the incoming effect's; only the first
        // match is used.
        int beContextIndex = this.battleEffects.FindIndex((BattleEffectContext context) =>
            {
                return !context.IsCumulable && context.BattleEffectName == battleEffect.Name; // index if not cumulative and same battle effect
            });

        if (beContextIndex < 0)
        {
            // No battle effect context found, create a new one
            beContextIndex = this.battleEffects.Count;
            this.battleEffects.Add(new BattleEffectContext(initiator, activator, this.target, battleEffect, this.Simulation,
                actionContext));

            // Update activator
            activator.AddBattleEffectContext(this.battleEffects[beContextIndex]);
            // Subscribed before Execute because the first update can already finish the context,
            // and the handler must be in place to remove it.
            this.battleEffects[beContextIndex].BattleEffectContextFinished += BattleEffectContext_Finished;

            this.battleEffects[beContextIndex].Execute(instructionContainer);
        }
        else
        {
            // We are on non cumulable mode, this context will be reset
            BattleEffect effectToUse = this.battleEffects[beContextIndex].CurrentBattleEffect;
            BattleActionContext actionContextToUse = this.battleEffects[beContextIndex].CurrentBattleActionContext;

            // The new battle effect is used unless the current one has a greater conflict priority value
            if (battleEffect.ConflictPriority >= effectToUse.ConflictPriority)
            {
                effectToUse = battleEffect;
                actionContextToUse = actionContext;
            }

            // The countdown restarts even when the existing effect wins, and this call's initiator
            // and activator are not used.
            this.battleEffects[beContextIndex].Reset(effectToUse, instructionContainer, actionContextToUse);
        }
    }

    public void OnRoundStart(IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.battleEffects != null);

        // Walks backwards because a context that finishes during its update removes itself from
        // the list, which then skips none of the entries still to visit.
        for (int i = this.battleEffects.Count - 1; i >= 0; --i)
        {
            this.battleEffects[i].OnRoundStart(instructionContainer);
            // The effect is updated at every round start, right after the round guard is cleared.
            this.battleEffects[i].UpdateEffect(instructionContainer);
        }
    }

    public void OnRoundEnd(IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.battleEffects != null);

        for (int i = this.battleEffects.Count - 1; i >= 0; --i)
            this.battleEffects[i].OnRoundEnd(instructionContainer);
    }

    public void OnUnitDeath(BattleSimulationUnit unit, IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.battleEffects != null);

        // Interrupt active battle effect
        for (int i = this.battleEffects.Count - 1; i >= 0; --i)
        {
            // Only contexts that target the dead unit and whose effect CanBeCanceled are
            // interrupted.
            if (this.battleEffects[i].Target.Unit == unit && this.battleEffects[i].CurrentBattleEffect.CanBeCanceled == true)
                this.battleEffects[i].InterruptBattleEffect(instructionContainer);
        }
    }

    public void ReleaseBattleEffect(IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.battleEffects != null);

        for (int i = this.battleEffects.Count - 1; i >= 0; --i)
        {
            BattleEffectContext beContext = this.battleEffects[i];
            Diagnostics.Assert(beContext != null);
            if (beContext.CurrentBattleEffect.CanBeCanceled == true)
            {
                // Cancelable contexts on a dead unit are skipped; the rest are forced to Finished.
                if (beContext.Target.Unit != null && beContext.Target.Unit.IsDead == true)
                    continue;
                beContext.ReleaseBattleEffect(instructionContainer);
            }
        }
    }

    /// <summary>
    /// Removes the finished context and unsubscribes, so the context holds no reference back to
    /// this controller.
    /// </summary>
    void BattleEffectContext_Finished(object sender, EventArgs args)
    {
        if (sender is BattleEffectContext)
        {
            BattleEffectContext context = sender as BattleEffectContext;
            this.battleEffects.Remove(context);

            context.BattleEffectContextFinished -= BattleEffectContext_Finished;
        }
    }
}
