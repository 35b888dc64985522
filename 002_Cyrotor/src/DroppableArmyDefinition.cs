/*
 * Reward entry that carries an ordered list of unit design names. It reads and writes that list
 * both as nested XML elements and as a count-prefixed binary sequence, and it compares two
 * definitions element by element.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

public class DroppableArmyDefinition : Droppable
{
    public DroppableArmyDefinition()
    {
    }

    /// <summary>
    /// The binary layout is an Int32 count followed by that many strings, mirroring Serialize.
    /// </summary>
    public override void Deserialize(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        this.UnitDesigns = new string[count];
        for (int index = 0; index < count; index++)
        {
            this.UnitDesigns[index] = reader.ReadString();
        }
    }

    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableArmyDefinition))
        {
            return false;
        }
        DroppableArmyDefinition droppableArmyDefinition = other as DroppableArmyDefinition;
        // A null list on either side counts as unequal, even when both are null. Otherwise the
        // names must match one for one in the same order.
        if (this.UnitDesigns == null || droppableArmyDefinition.UnitDesigns == null || this.UnitDesigns.Length != droppableArmyDefinition.UnitDesigns.Length)
        {
            return false;
        }
        for (int index = 0; index < this.UnitDesigns.Length; index++)
        {
            if (this.UnitDesigns[index] != droppableArmyDefinition.UnitDesigns[index])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Expects a UnitDesigns wrapper containing only UnitDesign children, reading start elements
    /// until the closing tag.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        List<string> unitDesigns = new List<string>();
        reader.ReadStartElement("UnitDesigns");
        while (reader.IsStartElement())
        {
            unitDesigns.Add(reader.ReadElementString("UnitDesign"));
        }
        reader.ReadEndElement("UnitDesigns");
        this.UnitDesigns = unitDesigns.ToArray();
    }

    public override void Serialize(BinaryWriter writer)
    {
        // A null list is written as count 0, so after a binary round trip it comes back as an
        // empty array, not null.
        if (this.UnitDesigns == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.UnitDesigns.Length);
            foreach (string unitDesign in this.UnitDesigns)
            {
                writer.Write(unitDesign);
            }
        }
    }

    public override string ToString()
    {
        string text = string.Empty;
        for (int index = 0; index < this.UnitDesigns.Length; index++)
        {
            text += string.Format("Droppable Army definition (UnitTypes.Length: {0})", this.UnitDesigns[index]);
        }
        return text;
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement("UnitDesigns");
        foreach (string unitDesign in this.UnitDesigns)
        {
            writer.WriteElementString("UnitDesign", unitDesign);
        }
        writer.WriteEndElement();
    }

    [XmlArrayItem(ElementName = "UnitDesign", Type = typeof(string))]
    [XmlArray("UnitDesigns")]
    public string[] UnitDesigns
    {
        get;
        set;
    }
}
