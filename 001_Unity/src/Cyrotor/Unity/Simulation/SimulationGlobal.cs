/*
 * Holds the state that every simulation tree shares: the list of root objects and the set of
 * global tags. The public members take SimulationObject.SyncObject, the lock the objects also use,
 * and the internal Unsafe_ members take no lock of their own. A tag change is handed to each root.
 * Refreshing the roots is optional, and the batch methods skip it.
 */
namespace Cyrotor.Unity.Simulation
{
	using System.Collections.Generic;

	/// <summary>
	/// The objects that have no parent (the roots of the simulation trees) and the global tags
	/// that every path may test. Adding or removing a global tag re-checks the providers of every
	/// tree against it.
	/// </summary>
	public static class SimulationGlobal
	{
		private static readonly List<SimulationObject> roots = new List<SimulationObject>();

		/// <summary>
		/// Handles of the global tags. They are used for lookups and to reject a second copy of a
		/// tag, and are kept in step with globalTags.
		/// </summary>
		private static readonly HashSet<int> globalTagHandles = new HashSet<int>();

		/// <summary>
		/// The same tags in the order they were added, as GlobalTags returns them.
		/// </summary>
		private static readonly List<StaticString> globalTags = new List<StaticString>();

		public static StaticString[] GlobalTags
		{
			get
			{
				lock (SimulationObject.SyncObject)
				{
					// Returns a copy taken under the lock, so the caller can keep it while tags
					// change.
					return SimulationGlobal.globalTags.ToArray();
				}
			}
		}

		public static void AddRoot(SimulationObject simulationObject)
		{
			lock (SimulationObject.SyncObject)
			{
				SimulationGlobal.Unsafe_AddRoot(simulationObject);
			}
		}

		public static void RemoveRoot(SimulationObject simulationObject)
		{
			lock (SimulationObject.SyncObject)
			{
				SimulationGlobal.Unsafe_RemoveRoot(simulationObject);
			}
		}

		public static bool GlobalTagsContains(StaticString tag)
		{
			// An empty tag is never global, and the answer comes without taking the lock.
			if (StaticString.IsNullOrEmpty(tag))
			{
				return false;
			}

			lock (SimulationObject.SyncObject)
			{
				return SimulationGlobal.globalTagHandles.Contains(tag.Handle);
			}
		}

		/// <summary>
		/// Adds a global tag; with refresh, the roots are refreshed afterwards.
		/// </summary>
		public static void AddGlobalTag(StaticString tag, bool refresh)
		{
			if (StaticString.IsNullOrEmpty(tag))
			{
				return;
			}

			lock (SimulationObject.SyncObject)
			{
				// A tag already present, by handle, changes nothing: no root is told and no
				// refresh runs.
				if (!SimulationGlobal.globalTagHandles.Add(tag.Handle))
				{
					return;
				}

				SimulationGlobal.globalTags.Add(tag);
				// Loops over a copy of the roots, so a root added or removed during these calls
				// does not change the loop.
				SimulationObject[] currentRoots = SimulationGlobal.roots.ToArray();
				for (int index = 0; index < currentRoots.Length; index++)
				{
					currentRoots[index].Unsafe_AddGlobalTag(tag);
				}

				if (refresh)
				{
					SimulationGlobal.Unsafe_RefreshRoots();
				}
			}
		}

		/// <summary>
		/// Each tag is passed with refresh false, so the roots are told of every tag but are
		/// refreshed only by a later call with refresh true.
		/// </summary>
		public static void AddGlobalTags(params string[] tags)
		{
			if (tags == null)
			{
				return;
			}

			for (int index = 0; index < tags.Length; index++)
			{
				SimulationGlobal.AddGlobalTag(new StaticString(tags[index]), false);
			}
		}

		public static void RemoveGlobalTag(StaticString tag, bool refresh)
		{
			if (StaticString.IsNullOrEmpty(tag))
			{
				return;
			}

			lock (SimulationObject.SyncObject)
			{
				// A tag that is not global returns at once, without touching the roots.
				if (!SimulationGlobal.globalTagHandles.Contains(tag.Handle))
				{
					return;
				}

				// Providers are withdrawn while the tag still holds, then the tag goes.
				SimulationObject[] currentRoots = SimulationGlobal.roots.ToArray();
				for (int index = 0; index < currentRoots.Length; index++)
				{
					currentRoots[index].Unsafe_RemoveGlobalTag(tag);
				}

				SimulationGlobal.globalTagHandles.Remove(tag.Handle);
				SimulationGlobal.globalTags.RemoveAll(match => match.Handle == tag.Handle);
				if (refresh)
				{
					SimulationGlobal.Unsafe_RefreshRoots();
				}
			}
		}

		public static void RemoveGlobalTags(params string[] tags)
		{
			if (tags == null)
			{
				return;
			}

			for (int index = 0; index < tags.Length; index++)
			{
				SimulationGlobal.RemoveGlobalTag(new StaticString(tags[index]), false);
			}
		}

		internal static void Unsafe_AddRoot(SimulationObject simulationObject)
		{
			// Null and an object already listed are ignored, so each root appears once.
			if (simulationObject != null && !SimulationGlobal.roots.Contains(simulationObject))
			{
				SimulationGlobal.roots.Add(simulationObject);
			}
		}

		internal static void Unsafe_RemoveRoot(SimulationObject simulationObject)
		{
			SimulationGlobal.roots.Remove(simulationObject);
		}

		/// <summary>
		/// Both callers already hold SyncObject, and this method calls Unsafe_Refresh on each root
		/// without locking again.
		/// </summary>
		private static void Unsafe_RefreshRoots()
		{
			SimulationObject[] currentRoots = SimulationGlobal.roots.ToArray();
			for (int index = 0; index < currentRoots.Length; index++)
			{
				currentRoots[index].Unsafe_Refresh();
			}
		}
	}
}
