namespace Cyrotor.Unity.View.Mapping.AddIns
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Makes the game objects of the mappings' nodes from their prefabs. Before the prefab is
	/// loaded, the pre-hooks may change its path (the first that returns true has given the final
	/// one); once the object is made (or not), the post-hooks are told (until one returns true).
	/// Under the GetPrefab policy the prefab itself is given, not a copy. A prefab that can't be
	/// loaded (the engine's assets: none is here) is stood for by the placeholder the view gives.
	/// </summary>
	public static class GameObjectAddIn
	{
		/// <summary>
		/// Returns true when it has given the path to load.
		/// </summary>
		public delegate bool PreHookEventHandler(ref string path);

		/// <summary>
		/// Returns true when no later hook is to be told.
		/// </summary>
		public delegate bool PostHookEventHandler(string path, GameObject gameObject, string name, bool instanciated);

		public static event PreHookEventHandler PreHook;

		public static event PostHookEventHandler PostHook;

		public enum Policy
		{
			/// <summary>
			/// The prefab is instantiated.
			/// </summary>
			Default,

			/// <summary>
			/// The prefab itself is given.
			/// </summary>
			GetPrefab
		}

		public static Policy GlobalPolicy { get; set; }

		/// <summary>
		/// Gives the placeholder of the prefab at a resource path that can't be loaded (null: none).
		/// </summary>
		public static Func<string, GameObject> Placeholder { get; set; }

		/// <summary>
		/// The object of the prefab at that resource path (a copy, or the prefab under the
		/// GetPrefab policy), named as asked; null when there is no such prefab.
		/// </summary>
		public static GameObject CreateGameObject(string path, string name)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("A game object needs the path of its prefab.", "path");
			}

			string assetPath = path;
			PreHookEventHandler preHook = GameObjectAddIn.PreHook;
			if (preHook != null)
			{
				foreach (PreHookEventHandler handler in preHook.GetInvocationList())
				{
					if (handler(ref assetPath))
					{
						break;
					}
				}
			}

			GameObject gameObject = null;
			bool instanciated = false;
			GameObject prefab = Resources.Load<GameObject>(assetPath);
			if (prefab == null && GameObjectAddIn.Placeholder != null)
			{
				prefab = GameObjectAddIn.Placeholder(assetPath);
			}

			if (prefab == null)
			{
				Diagnostics.LogWarning("Unable to load the prefab '{0}' of a mapping.", assetPath);
			}
			else if (GameObjectAddIn.GlobalPolicy == Policy.GetPrefab)
			{
				gameObject = prefab;
			}
			else
			{
				gameObject = UnityEngine.Object.Instantiate<GameObject>(prefab);
				gameObject.name = string.IsNullOrEmpty(name) ? prefab.name : name;
				instanciated = true;
			}

			string objectName = (gameObject != null) ? gameObject.name : name;
			PostHookEventHandler postHook = GameObjectAddIn.PostHook;
			if (postHook != null)
			{
				foreach (PostHookEventHandler handler in postHook.GetInvocationList())
				{
					if (handler(assetPath, gameObject, objectName, instanciated))
					{
						break;
					}
				}
			}

			return gameObject;
		}
	}
}
