using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A task a navy army may take: it says whether it is still valid, how fit an army is for it, and
/// where its target stands.
/// </summary>
public abstract class BaseNavyTask : ArmyTask
{
	/// <summary>
	/// The fitness of the army for the task; a negative value marks the army unfit.
	/// </summary>
	public abstract NavyTaskEvaluation ComputeFitness(BaseNavyArmy navyGarrison);

	/// <summary>
	/// Where the target (TargetGuid, found in the game's entities) stands; Invalid when it is gone
	/// or has no position.
	/// </summary>
	public virtual WorldPosition GetTargetPosition()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return WorldPosition.Invalid;
		}
		IGameEntityRepositoryService repository = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		IGameEntityWithWorldPosition target;
		if (repository == null || !repository.TryGetValue<IGameEntityWithWorldPosition>(this.TargetGuid, out target))
		{
			return WorldPosition.Invalid;
		}
		return target.WorldPosition;
	}

	/// <summary>
	/// How fit an army is from how far the target is, in turns of its moves: 1 on the spot, then
	/// 1 / (1 + turns), e.g. 0.25 three turns away. A fortress fleet can't leave its fortress, so
	/// any distance makes it unfit (0).
	/// </summary>
	protected HeuristicValue ComputeDistanceFitness(float distanceInTurn, BaseNavyArmy.ArmyRole role)
	{
		HeuristicValue distanceFitness = new HeuristicValue(0f);
		if (float.IsNaN(distanceInTurn) || float.IsInfinity(distanceInTurn))
		{
			distanceFitness.Log("No movement to reach the target.");
			return distanceFitness;
		}
		float turns = Math.Max(0f, distanceInTurn);
		if (role == BaseNavyArmy.ArmyRole.Fortress && turns > 0f)
		{
			distanceFitness.Log("A fortress does not move.");
			return distanceFitness;
		}
		distanceFitness.Add(1f, "Constant");
		distanceFitness.Divide(1f + turns, "One plus the distance in turns ({0})", new object[]
		{
			turns
		});
		return distanceFitness;
	}
}
