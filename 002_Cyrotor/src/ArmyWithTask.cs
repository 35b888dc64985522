using System;
using Cyrotor;
using Cyrotor.Unity.AI.SimpleBehaviorTree;

/// <summary>
/// An army the AI steers through tasks: it holds its main task, and each tick (while it is active
/// and asked to run) it runs the behaviour of that task, or its default behaviour when it has none.
/// The AI layer that owns it sets it to run again each turn.
/// </summary>
public abstract class ArmyWithTask : ITickable
{
	private ArmyBehavior defaultBehavior;

	private ITickableRepositoryAIHelper tickableRepository;

	private ArmyWithTask.ArmyBehaviorState behaviorState;

	protected ArmyWithTask()
	{
		this.State = TickableState.NoTick;
		this.BehaviorState = ArmyWithTask.ArmyBehaviorState.Sleep;
	}

	/// <summary>
	/// Whether the army's behaviour is to run (NeedRun) or waits for the next turn (Sleep).
	/// </summary>
	public enum ArmyBehaviorState
	{
		Sleep,
		NeedRun
	}

	public IGarrisonWithPosition Garrison { get; set; }

	public ArmyTask CurrentMainTask { get; private set; }

	/// <summary>
	/// The garrison the army goes after, chosen by its behaviour.
	/// </summary>
	public IGarrisonWithPosition MainAttackableTarget { get; set; }

	/// <summary>
	/// The path the army follows to its main target (ArmyBehavior.ComputePathToMain).
	/// </summary>
	public WorldPath PathToMainTarget { get; set; }

	public bool IsActive { get; set; }

	public TickableState State { get; set; }

	/// <summary>
	/// Setting it to NeedRun (the layer waking the army for the turn) asks for a tick as well.
	/// </summary>
	public ArmyWithTask.ArmyBehaviorState BehaviorState
	{
		get
		{
			return this.behaviorState;
		}
		set
		{
			this.behaviorState = value;
			if (value == ArmyWithTask.ArmyBehaviorState.NeedRun)
			{
				this.State = TickableState.NeedTick;
			}
		}
	}

	/// <summary>
	/// What the last run of the behaviour gave.
	/// </summary>
	public BehaviorNodeReturnCode LastBehaviorReturnCode { get; private set; }

	/// <summary>
	/// The behaviour run now: the main task's own, else the army's default one.
	/// </summary>
	public ArmyBehavior CurrentBehavior
	{
		get
		{
			if (this.CurrentMainTask != null && this.CurrentMainTask.Behavior != null)
			{
				return this.CurrentMainTask.Behavior;
			}
			if (this.defaultBehavior == null)
			{
				this.defaultBehavior = this.GetDefaultBehavior();
				if (this.defaultBehavior != null)
				{
					this.defaultBehavior.Initialize();
				}
			}
			return this.defaultBehavior;
		}
	}

	/// <summary>
	/// Registers the army to be ticked by the AI.
	/// </summary>
	public virtual void Initialize()
	{
		this.tickableRepository = AIScheduler.Services.GetService<ITickableRepositoryAIHelper>();
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Register(this);
		}
	}

	/// <summary>
	/// Leaves the main task and stops being ticked.
	/// </summary>
	public virtual void Release()
	{
		this.Unassign();
		if (this.tickableRepository != null)
		{
			this.tickableRepository.Unregister(this);
			this.tickableRepository = null;
		}
		this.State = TickableState.NoTick;
		this.BehaviorState = ArmyWithTask.ArmyBehaviorState.Sleep;
		this.Garrison = null;
		this.MainAttackableTarget = null;
		this.PathToMainTarget = null;
	}

	/// <summary>
	/// Takes the task as main task (leaving the one it had), with the fitness it was chosen for.
	/// </summary>
	public virtual void Assign(ArmyTask task, HeuristicValue fitness)
	{
		if (task == null)
		{
			throw new ArgumentNullException("task");
		}
		if (this.CurrentMainTask != null && this.CurrentMainTask != task)
		{
			this.Unassign();
		}
		if (task.AssignedArmy != null && task.AssignedArmy != this)
		{
			task.AssignedArmy.Unassign();
		}
		this.CurrentMainTask = task;
		task.AssignedArmy = this;
		task.CurrentAssignationFitness = fitness;
		task.State = ArmyTask.TaskState.Ongoing;
		this.ResetBehavior();
	}

	/// <summary>
	/// Leaves the main task, if any.
	/// </summary>
	public virtual void Unassign()
	{
		if (this.CurrentMainTask == null)
		{
			return;
		}
		if (this.CurrentMainTask.AssignedArmy == this)
		{
			this.CurrentMainTask.AssignedArmy = null;
			this.CurrentMainTask.CurrentAssignationFitness = null;
		}
		this.CurrentMainTask = null;
		this.MainAttackableTarget = null;
		this.ResetBehavior();
	}

	/// <summary>
	/// Chooses the main task again; true when it changed.
	/// </summary>
	public abstract bool ValidateMainTask();

	/// <summary>
	/// Runs the current behaviour once when the army is to run: a behaviour still at work, or one
	/// that ended without waiting for the next turn, is ticked again; one that failed or waits
	/// sleeps until the next turn.
	/// </summary>
	public virtual void Tick()
	{
		if (!this.IsActive || this.Garrison == null || this.BehaviorState != ArmyWithTask.ArmyBehaviorState.NeedRun)
		{
			this.State = TickableState.NoTick;
			return;
		}
		ArmyBehavior behavior = this.CurrentBehavior;
		if (behavior == null)
		{
			this.BehaviorState = ArmyWithTask.ArmyBehaviorState.Sleep;
			this.State = TickableState.NoTick;
			return;
		}
		this.LastBehaviorReturnCode = behavior.Behave(this);
		switch (this.LastBehaviorReturnCode)
		{
		case BehaviorNodeReturnCode.Running:
		case BehaviorNodeReturnCode.IsBusy:
			this.State = TickableState.NeedTick;
			break;
		default:
			// A run that succeeded without waiting for the next turn (a move done, movement left)
			// is evaluated again on the next tick; a failed one waits for the next turn.
			behavior.Reset();
			if (this.LastBehaviorReturnCode == BehaviorNodeReturnCode.Failure)
			{
				this.BehaviorState = ArmyWithTask.ArmyBehaviorState.Sleep;
			}
			this.State = (this.BehaviorState == ArmyWithTask.ArmyBehaviorState.NeedRun) ? TickableState.NeedTick : TickableState.NoTick;
			break;
		}
	}

	/// <summary>
	/// The behaviour run when the army has no task that brings its own (CurrentBehavior initializes
	/// it).
	/// </summary>
	protected abstract ArmyBehavior GetDefaultBehavior();

	private void ResetBehavior()
	{
		if (this.defaultBehavior != null)
		{
			this.defaultBehavior.Reset();
		}
		if (this.CurrentMainTask != null && this.CurrentMainTask.Behavior != null)
		{
			this.CurrentMainTask.Behavior.Reset();
		}
	}
}
