namespace Cyrotor.Extensions
{
	using UnityEngine;

	/// <summary>
	/// Extensions of the engine's game objects and transforms.
	/// </summary>
	public static class GameObjectExtension
	{
		/// <summary>
		/// Puts the game object and all under it on the layer of this name.
		/// </summary>
		public static void SetLayerRecursively(this GameObject gameObject, string layerName)
		{
			GameObjectExtension.SetLayerRecursively(gameObject, LayerMask.NameToLayer(layerName));
		}

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			if (gameObject == null)
			{
				return;
			}

			gameObject.layer = layer;
			Transform transform = gameObject.transform;
			for (int index = 0; index < transform.childCount; index++)
			{
				GameObjectExtension.SetLayerRecursively(transform.GetChild(index).gameObject, layer);
			}
		}

		/// <summary>
		/// Finds the transform of this name among the transform and all under it (depth first),
		/// or null.
		/// </summary>
		public static Transform Search(this Transform transform, string name)
		{
			if (transform == null)
			{
				return null;
			}

			if (transform.name == name)
			{
				return transform;
			}

			for (int index = 0; index < transform.childCount; index++)
			{
				Transform found = GameObjectExtension.Search(transform.GetChild(index), name);
				if (found != null)
				{
					return found;
				}
			}

			return null;
		}
	}
}
