/*
 * Requests a terraform device at a world position within a region. It holds the region index, the
 * position and the device definition name, each saved as an attribute before the base state. The
 * constructor with arguments fixes the timeout at 1 and uses an empty account tag. Loading
 * restores the same values through the parameterless constructor.
 */
using System;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_Terraform : EvaluableMessage
{
    public int RegionIndex { get; protected set; }

    public WorldPosition TerraformPosition { get; protected set; }

    public string DeviceDefinitionName { get; protected set; }

    public override void ReadXml(XmlReader reader)
    {
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
        // The position is rebuilt from separate Column and Row short attributes, matching the pair
        // that WriteXml writes.
        this.TerraformPosition = new WorldPosition
        {
            Column = reader.GetAttribute<short>("Column"),
            Row = reader.GetAttribute<short>("Row")
        };
        // Stored as a plain string, not as a resolved definition, so loading does no database
        // lookup and never cancels the message.
        this.DeviceDefinitionName = reader.GetAttribute<string>("DeviceDefinitionName");
        base.ReadXml(reader);
    }

    public EvaluableMessage_Terraform() : base(BlackboardLayerID.Empire)
    {
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        // The summary is labelled "Village Action" and includes the account tag, which is empty
        // for messages built with the constructor with arguments.
        return string.Format("{0,20} | Account {1,-10} | RegionIndex {2,-10} | TerraformPosition {3,-10} ", new object[]
        {
            "Village Action",
            base.AccountTag,
            this.RegionIndex,
            this.TerraformPosition
        });
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
        writer.WriteAttributeString<short>("Column", this.TerraformPosition.Column);
        writer.WriteAttributeString<short>("Row", this.TerraformPosition.Row);
        writer.WriteAttributeString<string>("DeviceDefinitionName", this.DeviceDefinitionName);
        base.WriteXml(writer);
    }

    public EvaluableMessage_Terraform(int regionIndex, WorldPosition terraformPosition, string deviceDefinitionName) : base(BlackboardLayerID.Empire, 1, StaticString.Empty)
    {
        this.RegionIndex = regionIndex;
        this.TerraformPosition = terraformPosition;
        this.DeviceDefinitionName = deviceDefinitionName;
    }
}
