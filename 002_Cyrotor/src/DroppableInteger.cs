/*
 * Reward entry that carries a single integer Value, stored as an Int32 in binary form and as a
 * Value element in XML.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.IO;
using System.Xml.Serialization;

public class DroppableInteger : Droppable
{
    public DroppableInteger()
    {
    }

    /// <summary>
    /// Reads the Int32 that Serialize writes.
    /// </summary>
    public override void Deserialize(BinaryReader reader)
    {
        this.Value = reader.ReadInt32();
    }

    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableInteger))
        {
            return false;
        }
        return this.Value == (other as DroppableInteger).Value;
    }

    public override void ReadXml(XmlReader reader)
    {
        reader.ReadStartElement();
        this.Value = reader.ReadElementString<int>("Value");
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Value);
    }

    public override string ToString()
    {
        return string.Format("Droppable Integer (Quantity: {0})", this.Value);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString<int>("Value", this.Value);
    }

    [XmlAttribute]
    public int Value
    {
        get;
        set;
    }
}
