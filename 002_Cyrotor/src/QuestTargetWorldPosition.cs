/*
 * Quest target naming a world position by row and column. It is written as the base type attribute
 * followed by a child WorldPosition element with both coordinates. Two targets are equal only when
 * both coordinates match.
 */
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestTargetWorldPosition : QuestTarget
{
    public short Row;

    public short Column;

    public QuestTargetWorldPosition()
    {
    }

    public QuestTargetWorldPosition(WorldPosition worldPosition)
    {
        Row = worldPosition.Row;
        Column = worldPosition.Column;
    }

    public override bool Equals(QuestTarget other)
    {
        if (!(other is QuestTargetWorldPosition))
        {
            return false;
        }
        var otherTarget = other as QuestTargetWorldPosition;
        // Both coordinates must match: (2, 5) and (5, 2) are different targets.
        return this.Row == otherTarget.Row && this.Column == otherTarget.Column;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // Row and Column are on the child "WorldPosition" element, which this call moves the
        // reader to.
        reader.ReadStartElement();
        this.Row = reader.GetAttribute<short>("Row");
        this.Column = reader.GetAttribute<short>("Column");
    }

    public override void WriteXml(XmlWriter writer)
    {
        // The base type attribute precedes the child element, since an XmlWriter accepts
        // attributes on an element only before its content.
        base.WriteXml(writer);
        writer.WriteStartElement("WorldPosition");
        writer.WriteAttributeString<short>("Row", this.Row);
        writer.WriteAttributeString<short>("Column", this.Column);
        writer.WriteEndElement();
    }
}
