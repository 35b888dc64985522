/*
 * Service that scores world positions as WorldPositionScore, both for colonization over candidate
 * positions and for city expansion. It also offers geometry helpers over position arrays:
 * barycenter, closest and farthest point from an origin, range checks, and counts by orientation.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public interface IWorldPositionEvaluationAIHelper : IService, IAIEvaluationHelper<WorldPositionScore, InterpreterContext>, ISimulationAIEvaluationHelper<WorldPositionScore>
{
	/// <summary>
	/// The result is an out parameter, so it is always assigned when the method returns normally;
	/// the next two methods work the same way.
	/// </summary>
	void ComputeBarycenter(WorldPosition[] listOfPosition, out WorldPosition barycenter);

	void ComputeClosestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final);

	void ComputeFarestPositionInList(WorldPosition[] listOfPosition, WorldPosition origin, out WorldPosition final);

	SimulationObject GetEmpireCityProxy(Empire empire);

	WorldPositionScore[] GetWorldPositionColonizationScore(Empire empire, WorldPosition[] listOfPositionCandidate);

	WorldPositionScore[] GetWorldPositionExpansionScore(Empire empire, City city);

	WorldPositionScore GetWorldPositionExpansionScore(Empire empire, City city, WorldPosition worldPosition);

	WorldPositionScore[] GetWorldPositionExpansionScore(Empire empire, City city, IEnumerable<WorldPosition> worldPosition);

	bool IsPositionInRange(WorldPosition origin, WorldPosition destination, int range);

	/// <summary>
	/// The array is passed by ref, so the implementation may write into the caller's array or
	/// replace it.
	/// </summary>
	void ComputeCountByOrientation(WorldPosition position, ref int[] countByOrientation);
}
