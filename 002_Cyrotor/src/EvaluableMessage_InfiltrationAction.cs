/*
 * Names an infiltration action and the hero to perform it. The message always sits on the Empire
 * layer with a timeout of 1 and the empire plan account. The action name and hero GUID are saved
 * as attributes before the base state.
 */
using System;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_InfiltrationAction : EvaluableMessage
{
    public GameEntityGUID HeroGuid { get; set; }

    public StaticString InfiltrationActionName { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        this.InfiltrationActionName = (StaticString)reader.GetAttribute<string>("InfiltrationActionName");
        this.HeroGuid = (GameEntityGUID)reader.GetAttribute<ulong>("HeroGuid");
        base.ReadXml(reader);
    }

    /// <summary>
    /// The account and timeout are fixed here, and the two-argument constructor chains to this one,
    /// so both paths share the same base setup.
    /// </summary>
    public EvaluableMessage_InfiltrationAction() : base(BlackboardLayerID.Empire, 1, AILayer_AccountManager.EmpirePlanAccountName)
    {
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | Action {1,-10} | Hero: {2,-10} ", "InfiltrationAction", this.InfiltrationActionName, this.HeroGuid);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<string>("InfiltrationActionName", this.InfiltrationActionName);
        // The hero GUID is written as a ulong, and ReadXml casts it back from the same attribute.
        writer.WriteAttributeString<ulong>("HeroGuid", this.HeroGuid);
        base.WriteXml(writer);
    }

    public EvaluableMessage_InfiltrationAction(StaticString infiltrationActionName, GameEntityGUID heroGuid) : this()
    {
        this.InfiltrationActionName = infiltrationActionName;
        this.HeroGuid = heroGuid;
    }
}
