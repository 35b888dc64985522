using Cyrotor.Xml;
using System.Xml.Serialization;

/// <summary>
/// Target identified only by region index. No reference to the Region is kept.
/// </summary>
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
        // Only another region target with the same index is equal.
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
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
        // The attribute is read first, because this call moves the reader past the start tag.
        reader.ReadStartElement();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.WriteStartElement("Region");
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
        writer.WriteEndElement();
    }
}
