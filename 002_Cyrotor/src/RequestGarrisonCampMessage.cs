/*
 * Unit list request for garrisoning a camp, identified by CampGuid, which is saved as an attribute
 * before the base request data.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class RequestGarrisonCampMessage : RequestUnitListMessage
{
    public RequestGarrisonCampMessage()
    {
    }

    public RequestGarrisonCampMessage(int empireTarget, ArmyPattern pattern, float score, GameEntityGUID campGuid, AICommanderMissionDefinition.AICommanderCategory commanderCategory) 
        : base(empireTarget, pattern, score, commanderCategory)
    {
        this.CampGuid = campGuid;
    }

    public GameEntityGUID CampGuid { get; set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        // This is read before base.ReadXml, matching the write order.
        this.CampGuid = new GameEntityGUID(reader.GetAttribute<ulong>("CampGuid"));
        base.ReadXml(reader);
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("CampGuid", this.CampGuid);
        base.WriteXml(writer);
    }
}
