// Part of the engine stand-in (stubs/UnityEngine): the property values that a Material, a MaterialPropertyBlock and
// the Shader globals keep, by property id (Shader.PropertyToID); not a type of the engine's API.
using System.Collections.Generic;

namespace UnityEngine
{
	internal sealed class ShaderProperties
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		private Dictionary<int, object> values = new Dictionary<int, object>();

		internal static int Id(string name)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id))
				{
					id = ids.Count + 1;
					ids.Add(name, id);
				}

				return id;
			}
		}

		internal bool IsEmpty
		{
			get { return this.values.Count == 0; }
		}

		internal bool Has(int id)
		{
			return this.values.ContainsKey(id);
		}

		internal void Set(int id, object value)
		{
			this.values[id] = value;
		}

		internal T Get<T>(int id, T defaultValue)
		{
			object value;
			if (this.values.TryGetValue(id, out value) && value is T)
			{
				return (T)value;
			}

			return defaultValue;
		}

		/// <summary>A float read from a value set as a float or an int (and the reverse), as shaders see them.</summary>
		internal float GetFloat(int id)
		{
			object value;
			if (!this.values.TryGetValue(id, out value))
			{
				return 0f;
			}

			if (value is float)
			{
				return (float)value;
			}

			return value is int ? (int)value : 0f;
		}

		internal void Clear()
		{
			this.values.Clear();
		}

		internal void CopyFrom(ShaderProperties other)
		{
			this.values = new Dictionary<int, object>(other.values);
		}

		internal ShaderProperties Clone()
		{
			ShaderProperties clone = new ShaderProperties();
			clone.CopyFrom(this);
			return clone;
		}
	}
}
