/*
 * Holds an Empire-layer request naming an empire plan and a level. The plan name is stored in
 * EmpirePlanClass, but in XML it is saved under the attribute "EmpirePlanDefinitionName". Both
 * attributes are handled before the base class state.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_EmpirePlan : EvaluableMessage
{
    public StaticString EmpirePlanClass { get; private set; }

    /// <summary>
    /// Unlike EmpirePlanClass, which is fixed after construction or loading, the level can be
    /// changed by callers.
    /// </summary>
    public int EmpirePlanLevel { get; set; }

    public override void ReadXml(XmlReader reader)
    {
        // The attribute name differs from the property name. Renaming either one here without
        // changing WriteXml would break loading of existing saves.
        this.EmpirePlanClass = (StaticString)reader.GetAttribute<string>("EmpirePlanDefinitionName");
        this.EmpirePlanLevel = reader.GetAttribute<int>("EmpirePlanLevel");
        base.ReadXml(reader);
    }

    public EvaluableMessage_EmpirePlan() : base(BlackboardLayerID.Empire)
    {
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | Plan {1,-10} | Level: {2,-10} ", "EmpirePlan", this.EmpirePlanClass, this.EmpirePlanLevel);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<string>("EmpirePlanDefinitionName", this.EmpirePlanClass);
        writer.WriteAttributeString<int>("EmpirePlanLevel", this.EmpirePlanLevel);
        base.WriteXml(writer);
    }

    public EvaluableMessage_EmpirePlan(StaticString empirePlanDefinitionName, int empirePlanLevel, int timeout, StaticString accountTag) : base(BlackboardLayerID.Empire, timeout, accountTag)
    {
        this.EmpirePlanClass = empirePlanDefinitionName;
        this.EmpirePlanLevel = empirePlanLevel;
    }
}
