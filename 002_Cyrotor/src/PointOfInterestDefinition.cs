/*
 * Holds a point of interest's position and its own property overrides, layered over the properties
 * of a shared template. Lookups check the overrides first, then the template if one is attached.
 * Enumeration skips template entries that an override hides. Binary serialization stores only the
 * template name, the position and the overrides, so Deserialize leaves PointOfInterestTemplate as
 * it was.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class PointOfInterestDefinition : IBinarySerializable
{
	/// <summary>
	/// Per-instance values that take precedence over template properties with the same key.
	/// </summary>
	private Dictionary<StaticString, string> overrides = new Dictionary<StaticString, string>();

	public Dictionary<StaticString, string> Overrides
	{
		get
		{
			return overrides;
		}
	}

	public PointOfInterestTemplate PointOfInterestTemplate { get; set; }

	public StaticString PointOfInterestTemplateName { get; set; }

	public WorldPosition WorldPosition { get; set; }

	void IBinarySerializable.Deserialize(BinaryReader reader)
	{
		// Read order must mirror Serialize: template name, row, column, override count, then each
		// key and value pair.
		PointOfInterestTemplateName = reader.ReadString();
		int row = reader.ReadInt32();
		int column = reader.ReadInt32();
		this.WorldPosition = new WorldPosition(row, column);
		// Clearing first stops a reused instance from keeping old entries; a key repeated in the
		// stream makes Dictionary.Add throw.
		overrides.Clear();
		int overrideCount = reader.ReadInt32();
		for (int i = 0; i < overrideCount; i++)
		{
			string key = reader.ReadString();
			string value = reader.ReadString();
			overrides.Add(key, value);
		}
	}

	void IBinarySerializable.Serialize(BinaryWriter writer)
	{
		writer.Write(PointOfInterestTemplateName);
		// Row and Column are cast to int to match the ReadInt32 calls in Deserialize.
		writer.Write((int)this.WorldPosition.Row);
		writer.Write((int)this.WorldPosition.Column);
		int count = overrides.Count;
		writer.Write(count);
		foreach (KeyValuePair<StaticString, string> @override in overrides)
		{
			string key = @override.Key;
			string value = @override.Value;
			writer.Write(key);
			writer.Write(value);
		}
	}

	public bool ContainsKey(StaticString key)
	{
		if (overrides.ContainsKey(key))
		{
			return true;
		}
		if (this.PointOfInterestTemplate != null && this.PointOfInterestTemplate.Properties.ContainsKey(key))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Lazily yields overrides first, then template properties whose key is not overridden, so each
	/// key appears once with its effective value.
	/// </summary>
	public IEnumerable<KeyValuePair<StaticString, string>> GetPropertiesAsEnumerator()
	{
		foreach (KeyValuePair<StaticString, string> kvp in overrides)
		{
			yield return kvp;
		}
		if (this.PointOfInterestTemplate != null)
		{
			foreach (KeyValuePair<StaticString, string> templateProperty in this.PointOfInterestTemplate.Properties)
			{
				if (!overrides.ContainsKey(templateProperty.Key))
				{
					yield return templateProperty;
				}
			}
		}
	}

	/// <summary>
	/// Overrides win over the template; on a miss in both, value holds whatever the last failed
	/// TryGetValue left in it.
	/// </summary>
	public bool TryGetValue(StaticString key, out string value)
	{
		if (overrides.TryGetValue(key, out value))
		{
			return true;
		}
		if (this.PointOfInterestTemplate != null && this.PointOfInterestTemplate.Properties.TryGetValue(key, out value))
		{
			return true;
		}
		return false;
	}
}
