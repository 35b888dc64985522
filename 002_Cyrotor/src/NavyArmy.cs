using System.Collections.Generic;

/// <summary>
/// A fleet of an empire steered by its navy layer: it takes its tasks from the commander of its
/// region, from the commanders around it and from the layer's tasks on armies, and keeps what its
/// behaviour chose (the opportunity it goes after, its safe position, the ruin it searches).
/// </summary>
public class NavyArmy : BaseNavyArmy
{
	private readonly List<IGarrisonWithPosition> opportunities = new List<IGarrisonWithPosition>();

	public NavyArmy(AILayer_Navy navyLayer)
	{
		this.NavyLayer = navyLayer;
		this.SafePosition = WorldPosition.Invalid;
	}

	public AILayer_Navy NavyLayer { get; private set; }

	/// <summary>
	/// The opportunity the army goes after, and its path there.
	/// </summary>
	public IGarrisonWithPosition SecondaryTarget { get; set; }

	public WorldPath PathToSecondaryTarget { get; set; }

	/// <summary>
	/// The opportunities found around the army by its last search.
	/// </summary>
	public List<IGarrisonWithPosition> Opportunities
	{
		get
		{
			return this.opportunities;
		}
	}

	/// <summary>
	/// Where the army shelters (invalid when it has to choose), and its path there.
	/// </summary>
	public WorldPosition SafePosition { get; set; }

	public WorldPath PathToSafePosition { get; set; }

	/// <summary>
	/// The ruin at sea the army goes to search.
	/// </summary>
	public PointOfInterest RuinToSearch { get; set; }

	public override void Unassign()
	{
		base.Unassign();
		this.SecondaryTarget = null;
		this.PathToSecondaryTarget = null;
		this.RoamingNextPosition = WorldPosition.Invalid;
		this.PathToRoamingPosition = null;
	}

	public override void Release()
	{
		base.Release();
		this.opportunities.Clear();
		this.SecondaryTarget = null;
		this.PathToSecondaryTarget = null;
		this.SafePosition = WorldPosition.Invalid;
		this.PathToSafePosition = null;
		this.RuinToSearch = null;
		this.NavyLayer = null;
	}

	/// <summary>
	/// Without a task, the fleet roams: it takes opportunities, else keeps safe.
	/// </summary>
	protected override ArmyBehavior GetDefaultBehavior()
	{
		return new NavyBehavior_Roaming();
	}

	/// <summary>
	/// Evaluates the valid tasks of the army's commander, of the commanders around it and the
	/// layer's tasks on armies; only the tasks the army is fit for (fitness above zero) are kept,
	/// the one it already holds boosted by 0.2.
	/// </summary>
	protected override void FilterTasks()
	{
		this.TaskEvaluations.Clear();
		if (this.Commander == null || this.Garrison == null || this.Garrison.CurrentUnitSlot <= 0)
		{
			return;
		}
		List<BaseNavyTask> tasks = new List<BaseNavyTask>();
		NavyCommander commander = this.Commander as NavyCommander;
		if (commander != null)
		{
			tasks.AddRange(commander.NavyTasks);
		}
		for (int index = 0; index < this.Commander.NeighbouringCommanders.Count; index++)
		{
			NavyCommander neighbour = this.Commander.NeighbouringCommanders[index] as NavyCommander;
			if (neighbour != null)
			{
				tasks.AddRange(neighbour.NavyTasks);
			}
		}
		if (this.NavyLayer != null)
		{
			tasks.AddRange(this.NavyLayer.ArmyBasedTasks);
		}
		for (int index = 0; index < tasks.Count; index++)
		{
			BaseNavyTask task = tasks[index];
			if (!task.CheckValidity())
			{
				continue;
			}
			NavyTaskEvaluation evaluation = task.ComputeFitness(this);
			if (evaluation == null || evaluation.Fitness == null || evaluation.Fitness.Value <= 0f)
			{
				continue;
			}
			if (this.CurrentMainTask == task || task.AssignedArmy == this)
			{
				evaluation.Fitness.Boost(0.2f, "Already assigned");
			}
			this.TaskEvaluations.Add(evaluation);
		}
	}
}
