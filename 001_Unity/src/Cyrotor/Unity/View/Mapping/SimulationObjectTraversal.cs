namespace Cyrotor.Unity.View.Mapping
{
	using Cyrotor.Unity.Simulation;
	using Cyrotor.Unity.Simulation.Advanced;
	using Cyrotor.Unity.View.Mapping.AddIns;
	using Cyrotor.Unity.View.Mapping.Xml;
	using UnityEngine;

	/// <summary>
	/// Walks the nodes of a mapping for a simulation object (the context's when none is set),
	/// depth first: a node applies when the object holds its tags, makes its object (through the
	/// game object add-in) under the object of the nearest node above that made one, and its
	/// children are walked after it. The object of the first node that made one is the result.
	/// Under the GetPrefab policy the walk stops at the first prefab.
	/// </summary>
	public class SimulationObjectTraversal
	{
		private static readonly char[] TagSeparators = new char[] { ',', ' ', ';' };

		public SimulationObject SimulationObject { get; set; }

		/// <summary>
		/// The object the last traversal made; null when it made none.
		/// </summary>
		public GameObject GameObject { get; private set; }

		public void Traverse(XmlMappingNode[] nodes, InterpreterContext context)
		{
			this.GameObject = null;
			SimulationObject simulationObject = this.SimulationObject;
			if (simulationObject == null && context != null)
			{
				simulationObject = context.SimulationObject;
			}

			this.Traverse(nodes, simulationObject, null);
		}

		private static bool Applies(XmlMappingNode node, SimulationObject simulationObject)
		{
			if (string.IsNullOrEmpty(node.Tags))
			{
				return true;
			}

			foreach (string tag in node.Tags.Split(SimulationObjectTraversal.TagSeparators, System.StringSplitOptions.RemoveEmptyEntries))
			{
				if (simulationObject == null || !simulationObject.Tags.Contains(tag))
				{
					return false;
				}
			}

			return true;
		}

		/// <returns>False once the walk is to stop.</returns>
		private bool Traverse(XmlMappingNode[] nodes, SimulationObject simulationObject, Transform parent)
		{
			if (nodes == null)
			{
				return true;
			}

			foreach (XmlMappingNode node in nodes)
			{
				if (node == null || !SimulationObjectTraversal.Applies(node, simulationObject))
				{
					continue;
				}

				Transform childParent = parent;
				if (!string.IsNullOrEmpty(node.Path))
				{
					GameObject gameObject = GameObjectAddIn.CreateGameObject(node.Path, node.Name);
					if (gameObject != null)
					{
						if (this.GameObject == null)
						{
							this.GameObject = gameObject;
						}

						if (GameObjectAddIn.GlobalPolicy == GameObjectAddIn.Policy.GetPrefab)
						{
							return false;
						}

						if (parent != null)
						{
							gameObject.transform.parent = parent;
						}

						childParent = gameObject.transform;
					}
				}

				if (!this.Traverse(node.Nodes, simulationObject, childParent))
				{
					return false;
				}
			}

			return true;
		}
	}
}
