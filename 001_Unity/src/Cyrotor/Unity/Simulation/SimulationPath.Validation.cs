namespace Cyrotor.Unity.Simulation
{
	using Cyrotor.Path;

	/// <summary>
	/// The objects a path leads to from a starting object: whether there is one, how many, the
	/// first, all of them.
	/// </summary>
	public partial class SimulationPath
	{
		/// <summary>
		/// Whether the path leads from the object to at least one object, under the semantic
		/// given (CheckValidity by default).
		/// </summary>
		public bool IsSimulationObjectValid(SimulationObject simulationObject, PathNavigatorSemantic semantic = PathNavigatorSemantic.CheckValidity)
		{
			return this.FindFirstValidatedObject(simulationObject, semantic) != null;
		}

		public int CountValidatedObjects(SimulationObject simulationObject)
		{
			if (simulationObject == null)
			{
				return 0;
			}

			int count = 0;
			SimulationPathNavigator navigator = new SimulationPathNavigator(
				(current, pathIndex) =>
				{
					count++;
					return PathNavigator<SimulationObject>.Result.Continue;
				},
				PathNavigatorSemantic.CheckValidity);
			lock (SimulationObject.SyncObject)
			{
				navigator.Traverse(simulationObject, this, 0);
			}

			return count;
		}

		/// <summary>
		/// Every object the path leads to from the object, in the order the path reaches them.
		/// </summary>
		public SimulationObject[] GetValidatedObjects(SimulationObject simulationObject, PathNavigatorSemantic semantic = PathNavigatorSemantic.CheckValidity)
		{
			if (simulationObject == null)
			{
				return new SimulationObject[0];
			}

			System.Collections.Generic.List<SimulationObject> validatedObjects = new System.Collections.Generic.List<SimulationObject>();
			SimulationPathNavigator navigator = new SimulationPathNavigator(
				(current, pathIndex) =>
				{
					validatedObjects.Add(current);
					return PathNavigator<SimulationObject>.Result.Continue;
				},
				semantic);
			lock (SimulationObject.SyncObject)
			{
				navigator.Traverse(simulationObject, this, 0);
			}

			return validatedObjects.ToArray();
		}

		/// <summary>
		/// The first object the path leads to from the wrapper's object (null if none, or no wrapper).
		/// </summary>
		public SimulationObject GetFirstValidatedObject(SimulationObjectWrapper context, PathNavigatorSemantic semantic = PathNavigatorSemantic.CheckValidity)
		{
			return (context == null) ? null : this.FindFirstValidatedObject(context.SimulationObject, semantic);
		}

		public SimulationObject FindFirstValidatedObject(SimulationObject simulationObject, PathNavigatorSemantic semantic = PathNavigatorSemantic.CheckValidity)
		{
			if (simulationObject == null)
			{
				return null;
			}

			SimulationObject first = null;
			SimulationPathNavigator navigator = new SimulationPathNavigator(
				(current, pathIndex) =>
				{
					if (first == null)
					{
						first = current;
					}

					return PathNavigator<SimulationObject>.Result.Continue;
				},
				semantic);
			lock (SimulationObject.SyncObject)
			{
				navigator.Traverse(simulationObject, this, 0);
			}

			return first;
		}
	}
}
