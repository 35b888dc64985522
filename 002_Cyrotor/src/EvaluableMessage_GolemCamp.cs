/*
 * Tracks an Empire-layer request for a named constructible element, kept alive by calling Tick
 * each turn. The element name is set at construction or by ReadXml and is saved as a single
 * attribute ahead of the base state.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_GolemCamp : EvaluableMessage
{
    public StaticString ConstructibleElementName { get; protected set; }

    public EvaluableMessage_GolemCamp() : base(BlackboardLayerID.Empire)
    {
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | {1,40}", "GolemCamp", this.ConstructibleElementName);
    }

    /// <summary>
    /// Reset and Pending both end in Pending with fresh interest and a timeout of 1. Obtaining gets
    /// fresh interest and a timeout of 1 but keeps its state. Every other state is left untouched.
    /// </summary>
    public void Tick(float globalMotivation, float localOpportunity)
    {
        if (base.EvaluationState == EvaluableMessage.EvaluableMessageState.Reset || base.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending)
        {
            base.SetInterest(globalMotivation, localOpportunity);
            base.TimeOut = 1;
            // A message in Reset is moved to Pending here, so a second Tick in the same state goes
            // through the same branch again.
            base.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
            return;
        }
        if (base.EvaluationState == EvaluableMessage.EvaluableMessageState.Obtaining)
        {
            base.SetInterest(globalMotivation, localOpportunity);
            base.TimeOut = 1;
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        this.ConstructibleElementName = (StaticString)reader.GetAttribute("ConstructibleElementName");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<StaticString>("ConstructibleElementName", this.ConstructibleElementName);
        base.WriteXml(writer);
    }

    public EvaluableMessage_GolemCamp(StaticString constructibleElementName, int timeout, StaticString accountTag) : base(BlackboardLayerID.Empire, timeout, accountTag)
    {
        this.ConstructibleElementName = constructibleElementName;
    }
}
