/*
 * Service that evaluates world positions into a float array supplied by the caller, reports
 * evaluation times overall, per empire and per region, and marks regions as changed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IWorldPositionSimulationEvaluatorService : IService
{
	void EvaluateWorldPositions(WorldPosition[] worldPositions, int worldPositionCountAsked, float[] resourceValues, int start = 0);

	EvaluationTime GetLastEmpireUpdateTime();

	void GetLastRegionUpdateTime(short[] regionIndexes, EvaluationTime[] lastUpdateTimes);

	bool GetIfSomethingChangedOnRegion(short[] regionIndexes, EvaluationTime[] lastUpdateTimes);

	void SetSomethingChangedOnRegion(short regionIndexes);

	EvaluationTime GetOverallUpdateTime();

	StaticString[] GetWorldPositionResourceNames();
}
