/*
 * An empire-layer message that names a commander category and a region index. The constructor sets
 * the base TimeOut to int.MinValue. Both values are stored as integer attributes.
 */
using Cyrotor.Xml;

public class CommanderMessage : BlackboardMessage
{
	public CommanderMessage() : base(BlackboardLayerID.Empire)
	{
		this.TimeOut = int.MinValue;
	}

	public AICommanderMissionDefinition.AICommanderCategory CommanderCategory { get; set; }

	public int RegionIndex { get; set; }

	public override void ReadXml(XmlReader reader)
	{
		this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
		this.CommanderCategory = (AICommanderMissionDefinition.AICommanderCategory)reader.GetAttribute<int>("CommanderCategory");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
		writer.WriteAttributeString<int>("CommanderCategory", (int)this.CommanderCategory);
	}
}
