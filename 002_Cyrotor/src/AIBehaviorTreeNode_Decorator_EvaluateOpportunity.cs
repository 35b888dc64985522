/// <summary>
/// Evaluation of an opportunity, a target the army could visit on its way to its main target:
/// how many turns the straight way and the way through the opportunity take.
/// </summary>
public static class AIBehaviorTreeNode_Decorator_EvaluateOpportunity
{
	/// <summary>
	/// A quick check, on straight distances and the army's full movement, that the opportunity is
	/// worth a detour: the army can move, both positions are valid and the opportunity is no
	/// farther from the army than the main target. mainTargetTurns gets the turns of the straight
	/// way to the main target, detourTurns those of the way through the opportunity (both rounded
	/// up), so that the caller can compare the extra turns with its own limit.
	/// </summary>
	public static bool IsDetourWorthCheckingFast(IWorldPositionningService worldPositionningService, Army army, WorldPosition opportunityPosition, WorldPosition mainTargetPosition, out int mainTargetTurns, out int detourTurns)
	{
		mainTargetTurns = 0;
		detourTurns = 0;
		if (!opportunityPosition.IsValid || !mainTargetPosition.IsValid)
		{
			return false;
		}

		float maximumMovement = army.GetPropertyValue(SimulationProperties.MaximumMovement);
		if (maximumMovement <= 0f)
		{
			return false;
		}

		int mainTargetDistance = worldPositionningService.GetDistance(army.WorldPosition, mainTargetPosition);
		int opportunityDistance = worldPositionningService.GetDistance(army.WorldPosition, opportunityPosition);
		int detourDistance = opportunityDistance + worldPositionningService.GetDistance(opportunityPosition, mainTargetPosition);
		mainTargetTurns = (int)System.Math.Ceiling(mainTargetDistance / maximumMovement);
		detourTurns = (int)System.Math.Ceiling(detourDistance / maximumMovement);
		return opportunityDistance <= mainTargetDistance;
	}
}
