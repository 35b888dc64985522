/*
 * Service that creates or fetches prefabs from a mapping name or a game entity, and reports the
 * asset path and name of the last object it instantiated.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public interface IWorldEntityMappingService : IService
{
	/// <summary>
	/// A bare null first argument is ambiguous, because both Instantiate overloads take a reference
	/// type first. Cast the null to choose one.
	/// </summary>
	GameObject Instantiate(string mappingName, SimulationObject simulationObject = null, InterpreterContext context = null);

	GameObject Instantiate(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null);

	GameObject GetPrefab(IGameEntity gameEntity, string mappingName = null, InterpreterContext context = null);

	string LastInstanciedObjectAssetPath();

	string LastInstanciedObjectAssetName();
}
