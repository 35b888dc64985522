// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.LayerMask and its
// layer names (the engine's built-in layers; a project's own layers come from its settings, which aren't here).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		private static readonly string[] LayerNames = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null
		};

		private int m_Mask;

		public int value { get { return this.m_Mask; } set { this.m_Mask = value; } }

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask result;
			result.m_Mask = intVal;
			return result;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= LayerNames.Length)
			{
				return string.Empty;
			}

			return LayerNames[layer] ?? string.Empty;
		}

		/// <summary>The index of the named layer, or -1 if no layer has that name.</summary>
		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(LayerNames, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}

			return mask;
		}
	}
}
