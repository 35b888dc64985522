/*
 * Quest target naming an empire by its index. It is written as the base type attribute followed by
 * a child Empire element carrying the index. Two such targets are equal when their indexes match.
 */
using Cyrotor.Xml;
using System.Xml.Serialization;

public class QuestTargetEmpire : QuestTarget
{
    public int EmpireIndex;

    public QuestTargetEmpire()
    {
    }

    public QuestTargetEmpire(Empire empire)
    {
        this.EmpireIndex = empire.Index;
    }

    public override bool Equals(QuestTarget other)
    {
        if (!(other is QuestTargetEmpire))
        {
            return false;
        }
        var otherTarget = other as QuestTargetEmpire;
        return this.EmpireIndex == otherTarget.EmpireIndex;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        // The index is on the child "Empire" element, which this call moves the reader to.
        reader.ReadStartElement();
        this.EmpireIndex = reader.GetAttribute<int>("EmpireIndex");
    }

    public override void WriteXml(XmlWriter writer)
    {
        // The base attribute goes on the current element, so it must be written before the child
        // element starts; an XmlWriter accepts attributes only before content.
        base.WriteXml(writer);
        writer.WriteStartElement("Empire");
        writer.WriteAttributeString<int>("EmpireIndex", this.EmpireIndex);
        writer.WriteEndElement();
    }
}
