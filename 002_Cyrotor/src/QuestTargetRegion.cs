/*
 * Quest target naming a region by its index. It is written as the base type attribute followed by
 * a child Region element holding RegionIndex. Two region targets are equal when their indexes
 * match.
 */
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestTargetRegion : QuestTarget
{
    public int RegionIndex;

    public QuestTargetRegion()
    {
    }

    public QuestTargetRegion(Region region)
    {
        this.RegionIndex = region.Index;
    }

    public override bool Equals(QuestTarget other)
    {
        if (!(other is QuestTargetRegion))
        {
            return false;
        }
        var otherRegion = other as QuestTargetRegion;
        return this.RegionIndex == otherRegion.RegionIndex;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // The attribute is on the child "Region" element, which this call moves the reader to.
        reader.ReadStartElement();
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
    }

    public override void WriteXml(XmlWriter writer)
    {
        // The inherited attribute has to be written first; once the Region child element starts,
        // the writer can no longer add attributes to the outer element.
        base.WriteXml(writer);
        writer.WriteStartElement("Region");
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
        writer.WriteEndElement();
    }
}
