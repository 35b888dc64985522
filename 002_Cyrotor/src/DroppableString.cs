/*
 * Droppable carrying a bare string Value with no lookup behind it. Value alone is written to XML
 * as a child element, to binary form as one string, and compared in Equals.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class DroppableString : Droppable
{
    public DroppableString()
    {
    }

    #region IXmlSerializable Members
    public override void ReadXml(XmlReader reader)
    {
        // Steps into the wrapping element before reading the Value child.
        reader.ReadStartElement();
        this.Value = reader.ReadElementString<string>("Value");
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString<string>("Value", this.Value);
    }
    #endregion

    #region Properties
    [XmlAttribute]
    public string Value { get; set; }
    #endregion

    #region Methods
    public override void Deserialize(BinaryReader reader)
    {
        this.Value = reader.ReadString();
    }

    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableString))
        {
            return false;
        }

        DroppableString droppableString = other as DroppableString;
        // Ordinal string equality, under which two null values also compare equal.
        return this.Value == droppableString.Value;
    }

    public override void Serialize(BinaryWriter writer)
    {
        writer.Write(this.Value);
    }

    public override string ToString()
    {
        return string.Format("Droppable string (value: '{0}')", this.Value);
    }
    #endregion
}
