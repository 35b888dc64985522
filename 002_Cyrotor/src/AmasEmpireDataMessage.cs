/*
 * Holds the empire-layer AI research weights plus peace and alliance technology weights, with
 * versioned XML. WriteXml always writes version 6. ReadXml also accepts older saves: from version
 * 2 it reads the two technology weights, and for versions 3 to 5 it skips obsolete elements when
 * they are present, so reading ends past them. From version 6 on, no obsolete elements are
 * expected.
 */
using Cyrotor;
using Cyrotor.Xml;

[Cyrotor.Diagnostics.Tag("AI")]
public class AmasEmpireDataMessage : BlackboardMessage
{
    public AmasEmpireDataMessage() : base(BlackboardLayerID.Empire)
    {
    }

    public float AllianceTechnologyWeight { get; set; }

    public float PeaceTechnologyWeight { get; set; }

    public float[] ResearchWeights { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        // The version is read before the base content, matching WriteXml, which writes it first.
        int version = reader.ReadVersionAttribute();
        base.ReadXml(reader);
        int attribute = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("ResearchWeights");
        this.ResearchWeights = new float[attribute];
        for (int index = 0; index < this.ResearchWeights.Length; index = index + 1)
        {
            this.ResearchWeights[index] = reader.ReadElementString<float>("Value");
        }
        reader.ReadEndElement("ResearchWeights");
        // Saves older than version 2 leave both technology weights at 0.
        if (version >= 2)
        {
            this.PeaceTechnologyWeight = reader.ReadElementString<float>("PeaceTechnologyWeight");
            this.AllianceTechnologyWeight = reader.ReadElementString<float>("AllianceTechnologyWeight");
        }
        // Only saves below version 6 can contain the elements skipped here, and each is skipped
        // only if it is actually present.
        if (version < 6)
        {
            if (version >= 3)
            {
                if (reader.IsStartElement("GlobalEconomicStress"))
                {
                    reader.Skip("GlobalEconomicStress");
                }
                if (reader.IsStartElement("GlobalMilitaryStress"))
                {
                    reader.Skip("GlobalMilitaryStress");
                }
                if (reader.IsStartElement("GlobalEconomicStressCoeff"))
                {
                    reader.Skip("GlobalEconomicStressCoeff");
                }
                if (reader.IsStartElement("GlobalMilitaryStressCoeff"))
                {
                    reader.Skip("GlobalMilitaryStressCoeff");
                }
                if (reader.IsStartElement("GlobalPriorityByObjective"))
                {
                    reader.Skip("GlobalPriorityByObjective");
                }
                if (reader.IsStartElement("AmasRegionDataList"))
                {
                    reader.Skip("AmasRegionDataList");
                }
            }
            // ParleyTechnologyWeight can appear from version 4 and GlobalEmpireSafety from version
            // 5.
            if (version >= 4 && reader.IsStartElement("ParleyTechnologyWeight"))
            {
                reader.Skip("ParleyTechnologyWeight");
            }
            if (version >= 5 && reader.IsStartElement("GlobalEmpireSafety"))
            {
                reader.Skip("GlobalEmpireSafety");
            }
        }
    }

    public override void WriteXml(XmlWriter writer)
    {
        // The written version is always 6, so the version check below always passes; adding a
        // field means raising this number and adding the matching version check in ReadXml.
        int version = writer.WriteVersionAttribute(6);
        base.WriteXml(writer);
        writer.WriteStartElement("ResearchWeights");
        int count = (this.ResearchWeights == null) ? 0 : this.ResearchWeights.Length;
        writer.WriteAttributeString<int>("Count", count);
        for (int index = 0; index < count; index = index + 1)
        {
            Diagnostics.Assert(this.ResearchWeights != null);
            writer.WriteElementString<float>("Value", this.ResearchWeights[index]);
        }
        writer.WriteEndElement();
        if (version >= 2)
        {
            writer.WriteElementString<float>("PeaceTechnologyWeight", this.PeaceTechnologyWeight);
            writer.WriteElementString<float>("AllianceTechnologyWeight", this.AllianceTechnologyWeight);
        }
    }
}
