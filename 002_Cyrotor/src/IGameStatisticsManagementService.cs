/*
 * Statistics service exposing a current Snapshot, taking named snapshots and reading an empire's
 * last-turn score as a float.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public interface IGameStatisticsManagementService : IService
{
	// Properties
	Snapshot Snapshot { get; }

	// Methods
	Snapshot TakeSnapshot(string name);

	float TryReadLastTurnScore(Empire empire, string scoreDefinitionName);
}
