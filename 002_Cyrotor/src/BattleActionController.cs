using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Runs the battle actions cast in a battle simulation: it keeps the context of every action not
/// finished yet (advancing its periods round after round) and, for every target an effect reaches,
/// the controller of the effects applied to it.
/// </summary>
[Diagnostics.Tag("BattleSimulation")]
public class BattleActionController
{
	private readonly List<BattleActionContext> battleActionContexts = new List<BattleActionContext>();
	private readonly Dictionary<GameEntityGUID, BattleEffectController> unitEffectControllers = new Dictionary<GameEntityGUID, BattleEffectController>();
	private readonly Dictionary<WorldPosition, BattleEffectController> groundEffectControllers = new Dictionary<WorldPosition, BattleEffectController>();
	private readonly List<BattleEffectController> effectControllers = new List<BattleEffectController>();

	public BattleActionController(BattleSimulation battleSimulation)
	{
		if (battleSimulation == null)
		{
			throw new ArgumentNullException("battleSimulation");
		}

		this.Simulation = battleSimulation;
	}

	public IList<BattleActionContext> BattleActionContexts
	{
		get
		{
			return this.battleActionContexts.AsReadOnly();
		}
	}

	/// <summary>
	/// Where the effects executed by the actions report while no other container is given: the
	/// simulation points it at the state (or round) being played.
	/// </summary>
	public IInstructionContainer CurrentInstructionContainer { get; set; }

	public BattleSimulation Simulation { get; private set; }

	/// <summary>
	/// Casts the action's group of effects on the targets: its context starts (incantation, then
	/// its effects if it has no incantation) and is kept while it has periods to run.
	/// </summary>
	public BattleActionContext ExecuteBattleAction(BattleAction battleAction, BattleEffects battleEffects, BattleSimulationUnit initiator, BattleSimulationUnit activator, BattleSimulationTarget[] targets, IInstructionContainer instructionContainer)
	{
		BattleActionContext context = new BattleActionContext(this, battleAction, battleEffects, initiator, activator, targets, (float)this.Simulation.BattleSimulationRandom.NextDouble());
		IInstructionContainer previousContainer = this.CurrentInstructionContainer;
		this.CurrentInstructionContainer = instructionContainer;
		try
		{
			context.RoundUpdate(instructionContainer);
		}
		finally
		{
			this.CurrentInstructionContainer = previousContainer;
		}

		if (context.State != BattleAction.State.Finished)
		{
			this.battleActionContexts.Add(context);
		}

		return context;
	}

	public void ExecuteBattleEffect(BattleSimulationUnit initiator, BattleSimulationUnit activator, BattleSimulationTarget target, BattleEffect battleEffect, BattleActionContext actionContext)
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}

		if (battleEffect == null)
		{
			throw new ArgumentNullException("battleEffect");
		}

		BattleEffectController controller = this.GetEffectController(target, true);
		controller.Execute(battleEffect, initiator, activator, this.CurrentInstructionContainer, actionContext);
	}

	/// <summary>
	/// The periods running on the target: those of the actions that target it.
	/// </summary>
	public ActivePeriod[] GetTargetActivePeriods(BattleSimulationTarget target)
	{
		List<ActivePeriod> periods = new List<ActivePeriod>();
		if (target == null)
		{
			return periods.ToArray();
		}

		for (int index = 0; index < this.battleActionContexts.Count; index++)
		{
			BattleActionContext context = this.battleActionContexts[index];
			bool targeted = (target.Unit != null) ? context.ContainsTarget(target.Unit) : Array.Exists(context.Targets, (BattleSimulationTarget match) => match.Unit == null && match.StaticPosition == target.StaticPosition);
			if (targeted)
			{
				periods.AddRange(context.ActivePeriods);
			}
		}

		return periods.ToArray();
	}

	public void OnRoundStart(IInstructionContainer instructionContainer)
	{
		this.CurrentInstructionContainer = instructionContainer;
		for (int index = this.battleActionContexts.Count - 1; index >= 0; index--)
		{
			this.battleActionContexts[index].OnRoundStart(instructionContainer);
		}

		for (int index = this.effectControllers.Count - 1; index >= 0; index--)
		{
			this.effectControllers[index].OnRoundStart(instructionContainer);
		}

		this.RemoveFinishedContexts();
	}

	public void OnRoundEnd(IInstructionContainer instructionContainer)
	{
		this.CurrentInstructionContainer = instructionContainer;
		for (int index = this.battleActionContexts.Count - 1; index >= 0; index--)
		{
			this.battleActionContexts[index].OnRoundEnd(instructionContainer);
		}

		for (int index = this.effectControllers.Count - 1; index >= 0; index--)
		{
			this.effectControllers[index].OnRoundEnd(instructionContainer);
		}

		this.RemoveFinishedContexts();
	}

	/// <summary>
	/// Interrupts the effects that can be canceled on the dead unit.
	/// </summary>
	public void OnUnitDeath(BattleSimulationUnit unit, IInstructionContainer instructionContainer)
	{
		IInstructionContainer previousContainer = this.CurrentInstructionContainer;
		this.CurrentInstructionContainer = instructionContainer;
		for (int index = this.effectControllers.Count - 1; index >= 0; index--)
		{
			this.effectControllers[index].OnUnitDeath(unit, instructionContainer);
		}

		this.CurrentInstructionContainer = previousContainer;
	}

	/// <summary>
	/// Ends every effect still running (those that can be canceled) and every action, at the end of
	/// the battle.
	/// </summary>
	public void Release(IInstructionContainer instructionContainer)
	{
		this.CurrentInstructionContainer = instructionContainer;
		for (int index = this.effectControllers.Count - 1; index >= 0; index--)
		{
			this.effectControllers[index].ReleaseBattleEffect(instructionContainer);
		}

		for (int index = 0; index < this.battleActionContexts.Count; index++)
		{
			this.battleActionContexts[index].ReleaseBattleAction(this);
		}

		this.battleActionContexts.Clear();
		this.CurrentInstructionContainer = null;
	}

	private BattleEffectController GetEffectController(BattleSimulationTarget target, bool create)
	{
		BattleEffectController controller;
		if (target.Unit != null)
		{
			if (!this.unitEffectControllers.TryGetValue(target.Unit.UnitGUID, out controller) && create)
			{
				controller = new BattleEffectController(new BattleSimulationTarget(target.Unit), this.Simulation);
				this.unitEffectControllers.Add(target.Unit.UnitGUID, controller);
				this.effectControllers.Add(controller);
			}
		}
		else if (!this.groundEffectControllers.TryGetValue(target.StaticPosition, out controller) && create)
		{
			controller = new BattleEffectController(new BattleSimulationTarget(target.StaticPosition), this.Simulation);
			this.groundEffectControllers.Add(target.StaticPosition, controller);
			this.effectControllers.Add(controller);
		}

		return controller;
	}

	private void RemoveFinishedContexts()
	{
		this.battleActionContexts.RemoveAll((BattleActionContext context) => context.State == BattleAction.State.Finished);
	}
}
