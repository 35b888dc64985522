/*
 * Reads and writes a biome type as one byte followed by a string. Both fields are only set by
 * construction or by Deserialize, and the type defaults to -1 with an empty value.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.IO;

public class BiomeTypeName : IBinarySerializable
{
    public BiomeTypeName()
    {
        this.TypeValue = -1;
        this.Value = string.Empty;
    }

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
        // The type is written as one unsigned byte, so the default -1 is written as 255 and reads
        // back as 255.
        writer.Write((byte)this.TypeValue);
        writer.Write((string)this.Value);
    }

    public int TypeValue { get; private set; }

    public StaticString Value { get; private set; }
}
