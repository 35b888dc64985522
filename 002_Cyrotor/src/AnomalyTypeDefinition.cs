using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

/// <summary>
/// An entry of the world's anomaly table (WorldAtlas.Tables.Anomalies): the name of the anomaly
/// type that the anomaly map holds as a number. The table is indexed by that number.
/// </summary>
public class AnomalyTypeDefinition : IBinarySerializable
{
	public AnomalyTypeDefinition()
	{
		this.Value = StaticString.Empty;
	}

	public byte TypeValue { get; set; }

	public StaticString Value { get; set; }

	void IBinarySerializable.Deserialize(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		this.TypeValue = reader.ReadByte();
		this.Value = reader.ReadString();
	}

	void IBinarySerializable.Serialize(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		string value = this.Value;
		writer.Write(this.TypeValue);
		writer.Write(value ?? string.Empty);
	}
}
