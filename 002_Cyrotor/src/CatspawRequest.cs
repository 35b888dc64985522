/*
 * Empire-level blackboard message asking for a catspaw army; it holds the army's GUID and a cost
 * and saves both as XML attributes ahead of the base message data.
 */
using Cyrotor.Xml;
public class CatspawRequest : EvaluableMessage
{
    public GameEntityGUID ArmyGuid { get; set; }
    public float Cost { get; protected set; }
    public CatspawRequest() : base(BlackboardLayerID.Empire, 1, AILayer_AccountManager.EmpirePlanAccountName)
    {
    }
    /// <summary>
    /// Reads the same two attributes that WriteXml writes, the GUID as an unsigned 64-bit value,
    /// then hands the reader to the base class.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        this.ArmyGuid = (GameEntityGUID)reader.GetAttribute<ulong>("ArmyGuid");
        this.Cost = reader.GetAttribute<float>("Cost");
        base.ReadXml(reader);
    }
    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | ArmyGuid {1,-10} | Cost {2,-10}", "CatspawRequest", ArmyGuid, Cost);
    }
    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteVersionAttribute(2);
        writer.WriteAttributeString<ulong>("ArmyGuid", (ulong)this.ArmyGuid);
        writer.WriteAttributeString<float>("Cost", this.Cost);
        base.WriteXml(writer);
    }
}
