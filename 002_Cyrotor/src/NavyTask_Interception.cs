/*
 * Intercepts one hostile fleet in the water region a navy commander defends. The task keeps only
 * the fleet's GUID and resolves it through the entity repository on each read of Target, so a
 * fleet that is gone reads as null. NavyCommander calls IsInterceptable before making a task, and
 * CheckValidity runs the same test again, so the task stops being valid once the fleet leaves the
 * region, empties or drops out of sight. ComputeFitness turns away unfit fleets with -1 and scores
 * the others by how many turns they need to reach the target.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Intercepts a hostile fleet sailing in the water region a navy commander defends.
/// </summary>
public class NavyTask_Interception : NavyTask
{
	private IWorldPositionningService worldPositionService;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	public NavyTask_Interception(AILayer_Navy navyLayer, NavyCommander commander, Army target)
		: base(navyLayer)
	{
		this.Commander = commander;
		this.TargetGuid = target.GUID;
		this.Behavior = new NavyBehavior_Interception();
		this.Behavior.Initialize();
		IGameService gameService = Services.GetService<IGameService>();
		this.worldPositionService = gameService.Game.Services.GetService<IWorldPositionningService>();
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
	}

	public NavyCommander Commander { get; private set; }

	/// <summary>
	/// The fleet to intercept; null once it is gone.
	/// </summary>
	public Army Target
	{
		get
		{
			Army target;
			this.gameEntityRepositoryService.TryGetValue<Army>(this.TargetGuid, out target);
			return target;
		}
	}

	/// <summary>
	/// A hostile army with units, at sea in the commander's region, seen by the commander's empire.
	/// </summary>
	public static bool IsInterceptable(NavyCommander commander, Army army)
	{
		// A null army covers a failed repository lookup, which is why CheckValidity can pass
		// Target in directly. Empty armies, the commander's own empire and privateers are never
		// intercepted.
		if (army == null || army.UnitsCount == 0 || army.Empire == commander.Owner || army.IsPrivateers)
		{
			return false;
		}
		IWorldPositionningService worldPositionService = commander.NavyLayer.WorldPositionService;
		if (worldPositionService.GetRegionIndex(army.WorldPosition) != commander.RegionData.WaterRegionIndex || !worldPositionService.IsWaterTile(army.WorldPosition))
		{
			return false;
		}
		IVisibilityService visibilityService = commander.NavyLayer.VisibilityService;
		// Without a visibility service this check and the camouflage check are both skipped, so
		// the army counts as seen.
		if (visibilityService != null && !visibilityService.IsWorldPositionVisibleFor(army.WorldPosition, commander.Owner))
		{
			return false;
		}
		// A camouflaged army must also be detected, not only on a visible tile.
		if (army.IsCamouflaged && visibilityService != null && !visibilityService.IsWorldPositionDetectedFor(army.WorldPosition, commander.Owner))
		{
			return false;
		}
		return commander.NavyLayer.IsHostile(army);
	}

	public override bool CheckValidity()
	{
		return this.Commander != null && this.Commander.NavyLayer != null && NavyTask_Interception.IsInterceptable(this.Commander, this.Target);
	}

	/// <summary>
	/// Only fleets of ships at least as strong as the target are fit: 1, times the distance
	/// fitness in turns of the fleet's moves.
	/// </summary>
	public override NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison)
	{
		NavyTaskEvaluation evaluation = new NavyTaskEvaluation();
		evaluation.Task = this;
		evaluation.Fitness = new HeuristicValue(0f);
		Army target = this.Target;
		// Unlike the blitz task, fortress garrisons are accepted here as well as task forces.
		if (navyGarrison.Role != BaseNavyArmy.ArmyRole.TaskForce && navyGarrison.Role != BaseNavyArmy.ArmyRole.Fortress)
		{
			evaluation.Fitness.Value = -1f;
			evaluation.Fitness.Log("Role is not valid for the task. Role={0}.", new object[]
			{
				navyGarrison.Role.ToString()
			});
			return evaluation;
		}
		// Equal power passes: a garrison of 50 against a target of 50 is fit, while 49 scores -1.
		if (target == null || navyGarrison.Garrison.GetPropertyValue(SimulationProperties.MilitaryPower) < target.GetPropertyValue(SimulationProperties.MilitaryPower))
		{
			evaluation.Fitness.Value = -1f;
			evaluation.Fitness.Log("Weaker than the target.");
			return evaluation;
		}
		evaluation.Fitness.Add(1f, "Constant");
		float distance = this.worldPositionService.GetDistance(navyGarrison.Garrison.WorldPosition, target.WorldPosition);
		// The distance is turned into turns of movement: a distance of 12 with a maximum movement
		// of 4 gives 3.
		evaluation.Fitness.Multiply(this.ComputeDistanceFitness(distance / navyGarrison.GetMaximumMovement(), navyGarrison.Role), "Distance");
		return evaluation;
	}

	public override string GetDebugTitle()
	{
		return base.GetDebugTitle() + " at " + this.GetTargetPosition().ToString();
	}
}
