/*
 * A message giving the prestige points a conversion needs and its priority. The parameterless
 * constructor uses the empire layer, and the other constructor lets the caller choose the layer.
 * Both values are attributes written before the base content.
 */
using Cyrotor.Xml;

public class ConversionNeedPrestigeMessage : BlackboardMessage
{
    public ConversionNeedPrestigeMessage() : base(BlackboardLayerID.Empire)
    {
    }

    public ConversionNeedPrestigeMessage(BlackboardLayerID layerId) : base(layerId)
    {
    }

    public float NeededPrestigePoints { get; set; }

    public float Priority { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        this.Priority = reader.GetAttribute<float>("Priority");
        this.NeededPrestigePoints = reader.GetAttribute<float>("NeededPrestigePoints");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<float>("Priority", this.Priority);
        writer.WriteAttributeString<float>("NeededPrestigePoints", this.NeededPrestigePoints);
        base.WriteXml(writer);
    }
}
