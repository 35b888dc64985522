/*
 * Pairs a short type id with a name in binary form. An extension method looks up names in an array
 * by index.
 */
using System.Xml.Serialization;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class TerrainTypeName : IBinarySerializable
{
	public TerrainTypeName()
	{
	}

	void IBinarySerializable.Deserialize(BinaryReader reader)
	{
		this.TypeValue = reader.ReadInt16();
		this.Value = reader.ReadString();
	}

	void IBinarySerializable.Serialize(BinaryWriter writer)
	{
		string value = this.Value;
		writer.Write(this.TypeValue);
		// A null name is written as an empty string. The order, Int16 then string, must match
		// Deserialize.
		writer.Write(value ?? string.Empty);
	}

	public StaticString Value { get; set; }

	public short TypeValue { get; set; }
}

public static class TerrainTypeNameExtension
{
	public static bool TryGetValue(this TerrainTypeName[] array, int terrainTypeId, ref StaticString terrainTypeName)
	{
		// Outside 0..Length-1 this returns false and leaves the ref value unchanged.
		if (terrainTypeId >= 0 && terrainTypeId < array.Length)
		{
			terrainTypeName = array[terrainTypeId].Value;
			return true;
		}
		return false;
	}
}
