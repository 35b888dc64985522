using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// Instantiation of a game entity's mapping under several interpreter contexts at once.
/// </summary>
public static class WorldEntityMappingServiceExtensions
{
	/// <summary>
	/// Instantiates the entity's mapping with the values of all the contexts (where two contexts hold
	/// the same name, the later one's value is used), on the simulation object of the first context that
	/// has one.
	/// </summary>
	public static GameObject Instantiate(this IWorldEntityMappingService service, IGameEntity gameEntity, string mappingName, InterpreterContext[] contexts)
	{
		if (contexts == null || contexts.Length == 0)
		{
			return service.Instantiate(gameEntity, mappingName, null);
		}

		if (contexts.Length == 1)
		{
			return service.Instantiate(gameEntity, mappingName, contexts[0]);
		}

		InterpreterContext merged = new InterpreterContext(null);
		foreach (InterpreterContext context in contexts)
		{
			if (context == null)
			{
				continue;
			}

			if (merged.SimulationObject == null)
			{
				merged.SimulationObject = context.SimulationObject;
			}

			context.CopyRegistersTo(merged);
		}

		return service.Instantiate(gameEntity, mappingName, merged);
	}
}
