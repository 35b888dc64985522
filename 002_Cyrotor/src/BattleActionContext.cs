/*
 * Runs one selected battle action through its lifecycle for a single activator. It moves Selected
 * → Incantation → InProgress → Cooldown → Finished as the matching BattlePeriods expire, and
 * executes the effects on prerequisite-passing targets while InProgress. The caller drives it with
 * OnRoundStart and then OnRoundEnd each round. OnRoundStart resets the per-round flags and
 * advances the state. OnRoundEnd ages the ActivePeriods and advances the state again only if a
 * period expired. Every RoundUpdate reports the resulting state and period progress as a
 * BattleActionUpdateInstruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

[Diagnostics.Tag("BattleSimulation")]
public class BattleActionContext
{
    #region Fields

    private readonly BattleEffects battleEffects;
    private readonly BattleActionController controller;
    private readonly BattleSimulationUnit initiator;
    private readonly BattleSimulationUnit activator;
    /// <summary>
    /// Set once periods have been aged this round; it stops a second OnRoundEnd in the same round
    /// from aging them twice.
    /// </summary>
    private bool hasBeenUpdatedThisRound;
    /// <summary>
    /// Set once effects have run this round; it stops RoundUpdate from executing them twice when it
    /// runs at both round start and round end.
    /// </summary>
    private bool effectsHaveBeenExecutedThisRound;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initiator and activator are not null-checked here. The context starts in Selected with no
    /// active periods, so the first RoundUpdate begins the incantation.
    /// </summary>
    public BattleActionContext(BattleActionController controller, BattleAction battleAction, BattleEffects battleEffects, BattleSimulationUnit initiator, BattleSimulationUnit activator, BattleSimulationTarget[] targets, float randomNumber)
    {
        if (controller == null)
        {
            throw new ArgumentNullException("controller");
        }

        if (battleAction == null)
        {
            throw new ArgumentNullException("battleAction");
        }

        if (battleEffects == null)
        {
            throw new ArgumentNullException("battleEffects");
        }

        if (targets == null)
        {
            throw new ArgumentNullException("targets");
        }

        this.ActivePeriods = new List<ActivePeriod>();
        this.BattleAction = battleAction;
        this.battleEffects = battleEffects;
        this.controller = controller;
        this.State = BattleAction.State.Selected;
        this.initiator = initiator;
        this.activator = activator;
        this.Targets = targets;
        this.RandomNumber = randomNumber;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Holds the periods of this context only; each entry stores this context as its Context, and
    /// the lookups below match on it.
    /// </summary>
    public List<ActivePeriod> ActivePeriods { get; protected set; }

    public BattleAction BattleAction { get; private set; }

    public BattleEffect[] BattleEffects
    {
        get
        {
            if (this.battleEffects == null || this.battleEffects.BattleEffectList == null)
            {
                return null;
            }
            return this.battleEffects.BattleEffectList;
        }
    }

    public BattleAction.State State { get; private set; }

    public float RandomNumber { get; private set; }

    public BattleSimulationTarget[] Targets { get; private set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Checks to see whether or not the target is targetted by this BattleActionContext.
    /// </summary>
    /// <param name="unit">The target to evaluate.</param>
    /// <returns>True if the unit is targetted; otherwise false.</returns>
    public bool ContainsTarget(BattleSimulationUnit unit)
    {
        if (this.Targets == null)
        {
            return false;
        }
        // A target matches when its Unit equals the given unit; targets without a unit can only
        // match a null argument.
        return Array.Exists(this.Targets, delegate(BattleSimulationTarget target)
        {
            return target.Unit == unit;
        });
    }

    /// <summary>
    /// Resetting both flags before the update lets this round's period aging and effect execution
    /// happen once each.
    /// </summary>
    public void OnRoundStart(IInstructionContainer instructionContainer)
    {
        this.hasBeenUpdatedThisRound = false;
        this.effectsHaveBeenExecutedThisRound = false;
        this.RoundUpdate(instructionContainer);
    }

    public void OnRoundEnd(IInstructionContainer instructionContainer)
    {
        // A second RoundUpdate is needed only when a period expired, because only then can the
        // state advance.
        bool updateNeeded = UpdateActivePeriod();
        if (updateNeeded)
        {
            this.RoundUpdate(instructionContainer);
        }
    }

    public void ReleaseBattleAction(BattleActionController battleActionController)
    {
        // Jumps straight to Finished, skipping any remaining periods. Later RoundUpdate calls then
        // make no transition, run no effects and report zero round counts.
        this.State = BattleAction.State.Finished;
    }

    /// <summary>
    /// The state checks below run in sequence within one call, so several stages can pass at once.
    /// If there is no incantation period, or its length is 0, Selected passes through Incantation
    /// straight into InProgress. Example with a 2-round incantation: round 1 start enters
    /// Incantation; round 1 end ages it to 1; round 2 end ages it to 2, removes it, and this second
    /// update enters InProgress and executes the effects.
    /// </summary>
    public void RoundUpdate(IInstructionContainer instructionContainer)
    {
        Diagnostics.Assert(this.ActivePeriods != null);
        Diagnostics.Assert(this.initiator != null);
        Diagnostics.Assert(this.BattleAction != null);

        BattleActionUpdateInstruction battleActionUpdateInstruction = new BattleActionUpdateInstruction(this.activator.UnitGUID);
        battleActionUpdateInstruction.BattleActionName = this.BattleAction.Name;

        if (this.State == BattleAction.State.Selected)
        {
            this.State = BattleAction.State.Incantation;
            battleActionUpdateInstruction.IsBeginning = true;
            if (this.BattleAction.Periods != null)
            {
                BattlePeriod battlePeriod = this.BattleAction.Periods != null ? this.BattleAction.Periods.FirstOrDefault(period => period.Type == BattlePeriod.Incantation) : null;
                AddPeriod(this, battlePeriod);
            }
        }
        if (this.State == BattleAction.State.Incantation && !this.IsPeriodActive(this, BattlePeriod.Incantation))
        {
            this.State = BattleAction.State.InProgress;
            BattlePeriod battlePeriod = this.BattleAction.Periods != null ? this.BattleAction.Periods.FirstOrDefault(period => period.Type == BattlePeriod.Duration) : null;
            if (battlePeriod == null)
            {
                // Without a configured Duration period, a one-round period stands in, so the
                // action stays InProgress for at least one round instead of passing straight
                // through.
                battlePeriod = new BattlePeriod(BattlePeriod.Duration);
                battlePeriod.RoundDuration = 1; // force the duration to at least one round
            }
            AddPeriod(this, battlePeriod);
            
        }
        if (this.State == BattleAction.State.InProgress && !this.IsPeriodActive(this, BattlePeriod.Duration))
        {
            this.State = BattleAction.State.Cooldown;
            if (this.BattleAction.Periods != null)
            {
                BattlePeriod battlePeriod = this.BattleAction.Periods != null ? this.BattleAction.Periods.FirstOrDefault(period => period.Type == BattlePeriod.Cooldown) : null;
                AddPeriod(this, battlePeriod);
            }
        }
        if (this.State == BattleAction.State.Cooldown && !this.IsPeriodActive(this, BattlePeriod.Cooldown))
        {
            this.State = BattleAction.State.Finished;
        }
        // Effects run only after the transitions above, so they never run in a call that ends in
        // Cooldown or Finished.
        if (this.State == BattleAction.State.InProgress)
        {
            this.ExecuteBattleEffects();
        }

        // Zeros are reported when no period matches the current state, such as Selected, Finished,
        // or a stage whose period was skipped.
        battleActionUpdateInstruction.StateRoundDuration = 0;
        battleActionUpdateInstruction.StateRemainingRound = 0;
        ActivePeriod activePeriod = this.GetCurrentPeriod(this);
        if (activePeriod != null)
        {
            Diagnostics.Assert(activePeriod.Period != null);
            battleActionUpdateInstruction.StateRoundDuration = activePeriod.Period.RoundDuration;
            battleActionUpdateInstruction.StateRemainingRound = activePeriod.RemainingRound;
        }
        battleActionUpdateInstruction.BattleActionState = this.State;

        if (instructionContainer != null)
        {
            instructionContainer.ReportInstruction(battleActionUpdateInstruction);
        }
    }

    #endregion Methods

    #region Private methods

    private void AddPeriod(BattleActionContext context, BattlePeriod period)
    {
        Diagnostics.Assert(context != null);

        // Periods that are missing or 0 rounds long are not stored, so IsPeriodActive reports
        // false and the state machine moves past that stage at once.
        if (period == null || period.RoundDuration == 0)
        {
            return;
        }

        Diagnostics.Assert(this.ActivePeriods != null);
        this.ActivePeriods.Add(new ActivePeriod(context, period, 0));
    }

    /// <summary>
    /// Returns true when no prerequisites exist. For a target without a unit, it returns true only
    /// when the prerequisite list is empty. Otherwise it evaluates every non-null prerequisite
    /// against the target unit, with Initiator, InitiatorTarget, RandomNumber and
    /// DistanceInitiatorToTarget registered as symbols, and stops at the first failure.
    /// </summary>
    private bool CheckPrerequisites(BattleSimulationTarget target)
    {
        if (this.battleEffects == null)
        {
            throw new Exception("Battle action context effects are not set.");
        }
        if (this.initiator == null)
        {
            throw new Exception("Battle action context initiator is not set.");
        }

        // no prerequisites, no problem
        if (this.battleEffects.Prerequisites == null)
        {
            return true;
        }

        if (target.Unit == null)
        {
            return this.battleEffects.Prerequisites.Length == 0;
        }

        Diagnostics.Assert(this.controller != null);
        Diagnostics.Assert(this.controller.Simulation != null && this.controller.Simulation.BattleSimulationRandom != null);

        // register ambient symbols that we will use in the prerequisites
        InterpreterContext interpreterContext = new InterpreterContext(target.Unit.SimulationObject);
        interpreterContext.Register("Initiator", this.initiator.SimulationObject);
        BattleSimulationTarget initiatorTartet = this.initiator.GetUnitTarget();
        // InitiatorTarget is registered only when the initiator currently has a target unit, so
        // prerequisites that use it see no such symbol otherwise.
        if (initiatorTartet != null && initiatorTartet.Unit != null)
        {
            interpreterContext.Register("InitiatorTarget", initiatorTartet.Unit.SimulationObject);
        }
        interpreterContext.Register("RandomNumber", this.RandomNumber);

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null && gameService.Game != null && gameService.Game.Services != null);
        IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        // The distance is measured to the target's dynamic position, not a fixed one.
        interpreterContext.Register("DistanceInitiatorToTarget", worldPositionningService.GetDistance(this.initiator.Position, target.DynamicPosition));

        for (int i = 0; i < this.battleEffects.Prerequisites.Length; i++)
        {
            Prerequisite prerequisite = this.battleEffects.Prerequisites[i];
            if (prerequisite == null)
            {
                Diagnostics.LogWarning("{0} contains a null prerequisite.", this.BattleAction.Name);
                // Null entries are skipped rather than treated as a failure.
                continue;
            }
            if (!prerequisite.Check(interpreterContext))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For each target that is not ignored and passes the prerequisites, it hands every effect, in
    /// array order, to the controller along with this context.
    /// </summary>
    private void ExecuteBattleEffects()
    {
        if (this.effectsHaveBeenExecutedThisRound)
        {
            return;
        }
        Diagnostics.Assert(this.BattleEffects != null);
        Diagnostics.Assert(this.Targets != null);
        Diagnostics.Assert(this.controller != null);
        for (int i = 0; i < this.Targets.Length; i++)
        {
            if (this.Targets[i].Ignore)
            {
                continue;
            }
            BattleSimulationTarget target = this.Targets[i];
            if (!this.CheckPrerequisites(target))
            {
                continue;
            }
            for (int j = 0; j < this.BattleEffects.Length; j++)
            {
                BattleEffect currentBattleEffect = this.BattleEffects[j];
                this.controller.ExecuteBattleEffect(this.initiator, this.activator, target, currentBattleEffect, this);
            }
        }
        // The flag is set even when no target qualified, so a later call in the same round does
        // nothing.
        this.effectsHaveBeenExecutedThisRound = true;
    }

    /// <summary>
    /// Maps the current state to the period type that governs it. Selected, Finished and the other
    /// states map to Empty and give null.
    /// </summary>
    private ActivePeriod GetCurrentPeriod(BattleActionContext context)
    {
        StaticString periodType = StaticString.Empty;
        switch (this.State)
        {
            case BattleAction.State.Incantation:
                periodType = BattlePeriod.Incantation;
                break;
            case BattleAction.State.InProgress:
                periodType = BattlePeriod.Duration;
                break;
            case BattleAction.State.Cooldown:
                periodType = BattlePeriod.Cooldown;
                break;
        }
        if (periodType == StaticString.Empty)
        {
            return null;
        }
        Diagnostics.Assert(this.ActivePeriods != null);
        return this.ActivePeriods.Find(delegate(ActivePeriod activePeriod)
        {
            return activePeriod.Context == context && activePeriod.Period.Type == periodType;
        });
    }

    private bool IsPeriodActive(BattleActionContext context, StaticString periodType)
    {
        return this.ActivePeriods.Any(delegate(ActivePeriod activePeriod)
        {
            return activePeriod.Context == context && activePeriod.Period.Type == periodType;
        });
    }

    /// <summary>
    /// Ages every active period by one round and removes those that finished. It returns true if
    /// any period was removed, and it does nothing after the first call in a round.
    /// </summary>
    private bool UpdateActivePeriod()
    {
        bool hasBeenUpdated = false;

        if (this.hasBeenUpdatedThisRound)
        {
            return hasBeenUpdated;
        }

        // Walking backwards keeps the indices of unvisited entries valid when RemoveAt shifts the
        // list.
        for (int j = this.ActivePeriods.Count - 1; j >= 0; j--)
        {
            Diagnostics.Assert(this.ActivePeriods[j] != null);
            this.ActivePeriods[j].OnRoundStart();
            if (this.ActivePeriods[j].IsFinished)
            {
                this.ActivePeriods.RemoveAt(j);
                hasBeenUpdated = true;
            }
        }

        this.hasBeenUpdatedThisRound = true;

        return hasBeenUpdated;
    }

    #endregion Private methods
}
