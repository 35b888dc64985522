/*
 * Unit list request for garrisoning a city, identified by CityGuid, which is saved as an attribute
 * before the base request data.
 */
using Cyrotor;

using Cyrotor.Unity.AI;

public class RequestGarrisonMessage : RequestUnitListMessage
{
	public RequestGarrisonMessage()
	{
	}

	public RequestGarrisonMessage(int empireTarget, ArmyPattern pattern, float score, GameEntityGUID cityGuid, AICommanderMissionDefinition.AICommanderCategory commanderCategory) 
		: base(empireTarget, pattern, score, commanderCategory)
	{
		this.CityGuid = cityGuid;
	}

	public GameEntityGUID CityGuid { get; set; }


	public override void ReadXml(Cyrotor.Xml.XmlReader reader)
	{
		// This is read before base.ReadXml, matching the order used by WriteXml.
		this.CityGuid = new GameEntityGUID(reader.GetAttribute<ulong>("CityGuid"));
		base.ReadXml(reader);
	}

	public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", this.CityGuid);
		base.WriteXml(writer);
	}
}
