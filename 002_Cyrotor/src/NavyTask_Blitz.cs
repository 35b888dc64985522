using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Attacks a fortress of the water region a navy commander takes over, or bombards a hostile city
/// on the shores of the region it harasses.
/// </summary>
public class NavyTask_Blitz : NavyTask
{
	private IWorldPositionningService worldPositionService;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	public NavyTask_Blitz(AILayer_Navy navyLayer, NavyCommander commander, IGarrisonWithPosition target)
		: base(navyLayer)
	{
		this.Commander = commander;
		this.TargetGuid = target.GUID;
		this.Behavior = new NavyBehavior_Blitz();
		this.Behavior.Initialize();
		IGameService gameService = Services.GetService<IGameService>();
		this.worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
	}

	public NavyCommander Commander { get; private set; }

	/// <summary>
	/// The fortress or city to attack; null once it is gone.
	/// </summary>
	public IGarrisonWithPosition Target
	{
		get
		{
			IGarrisonWithPosition target;
			this.gameEntityRepositoryService.TryGetValue<IGarrisonWithPosition>(this.TargetGuid, out target);
			return target;
		}
	}

	/// <summary>
	/// A fortress stays a target until the owner occupies it, a city while it is hostile.
	/// </summary>
	public override bool CheckValidity()
	{
		IGarrisonWithPosition target = this.Target;
		if (target == null || this.Commander == null || this.Commander.NavyLayer == null)
		{
			return false;
		}
		Fortress fortress = target as Fortress;
		if (fortress != null)
		{
			return fortress.Occupant != this.Owner;
		}
		return target.Empire != this.Owner && this.Commander.NavyLayer.IsHostile(target);
	}

	/// <summary>
	/// Only fleets of ships of at least medium size are fit: 1, times the distance fitness in
	/// turns of the fleet's moves.
	/// </summary>
	public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
	{
		NavyTaskEvaluation evaluation = new NavyTaskEvaluation();
		evaluation.Task = this;
		evaluation.Fitness = new HeuristicValue(0f);
		if (navyGarrison.Role != BaseNavyArmy.ArmyRole.TaskForce)
		{
			evaluation.Fitness.Value = -1f;
			evaluation.Fitness.Log("Role is not valid for the task. Role={0}.", new object[]
			{
				navyGarrison.Role.ToString()
			});
			return evaluation;
		}
		if (navyGarrison.ArmySize < BaseNavyArmy.ArmyState.Medium)
		{
			evaluation.Fitness.Value = -1f;
			evaluation.Fitness.Log("Army too small. Size={0}.", new object[]
			{
				navyGarrison.ArmySize.ToString()
			});
			return evaluation;
		}
		evaluation.Fitness.Add(1f, "Constant");
		float distance = this.worldPositionService.GetDistance(navyGarrison.Garrison.WorldPosition, this.GetTargetPosition());
		evaluation.Fitness.Multiply(this.ComputeDistanceFitness(distance / navyGarrison.GetMaximumMovement(), navyGarrison.Role), "Distance");
		return evaluation;
	}

	public override string GetDebugTitle()
	{
		return base.GetDebugTitle() + " at " + this.GetTargetPosition().ToString();
	}
}
