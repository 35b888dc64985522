/*
 * Stores one region's AI data (region index, local economic stress and named objective scores)
 * with versioned XML. WriteXml writes version 2. ReadXml reads LocalEconomicStress only from
 * version 2 on and otherwise leaves it at 0.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Xml.Serialization.Parsers;
using UnityEngine;

public class AmasRegionData : IXmlSerializable
{

    public float LocalEconomicStress { get; set; }

    public AIScoring[] LocalPriorityByObjective { get; set; }

    public int RegionIndex { get; set; }

    public virtual void ReadXml(XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        // RegionIndex is an attribute, so it is read before entering the element.
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
        reader.ReadStartElement();
        if (version >= 2)
        {
            this.LocalEconomicStress = reader.ReadElementString<float>("LocalEconomicStress");
        }
        // Count on LocalPriorityByObjective sizes the array; each entry is a Name element followed
        // by a Value element, in that order.
        int priorityCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("LocalPriorityByObjective");
        this.LocalPriorityByObjective = new AIScoring[priorityCount];
        for (int i = 0; i < this.LocalPriorityByObjective.Length; i++)
        {
            AIScoring aiscoring = default(AIScoring);
            aiscoring.Name = reader.ReadElementString<string>("Name");
            aiscoring.Value = reader.ReadElementString<float>("Value");
            this.LocalPriorityByObjective[i] = aiscoring;
        }
        reader.ReadEndElement("LocalPriorityByObjective");
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.WriteVersionAttribute(2);
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
        writer.WriteElementString<float>("LocalEconomicStress", this.LocalEconomicStress);
        writer.WriteStartElement("LocalPriorityByObjective");
        // A null array is written as Count 0 with no entries.
        int priorityCount = (this.LocalPriorityByObjective == null) ? 0 : this.LocalPriorityByObjective.Length;
        writer.WriteAttributeString<int>("Count", priorityCount);
        for (int i = 0; i < priorityCount; i++)
        {
            Cyrotor.Diagnostics.Assert(this.LocalPriorityByObjective != null);
            writer.WriteElementString<string>("Name", this.LocalPriorityByObjective[i].Name);
            writer.WriteElementString<float>("Value", this.LocalPriorityByObjective[i].Value);
        }
        writer.WriteEndElement();
    }
}
