/*
 * Empire-layer message asking the AI to build the wonder named by ConstructibleElementName. Tick
 * is the repeated update, and what it does depends on the base evaluation state. The name is saved
 * as an attribute under a version attribute of 3, ahead of the base data.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class EvaluableMessage_Wonder : EvaluableMessage
{
    public EvaluableMessage_Wonder()
        : base(BlackboardLayerID.Empire)
    { }

    public EvaluableMessage_Wonder(StaticString constructibleElementName, int timeout, StaticString accountTag)
        : base(BlackboardLayerID.Empire, timeout, accountTag)
    {
        this.ConstructibleElementName = constructibleElementName;
    }

    public StaticString ConstructibleElementName { get; protected set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        int version = reader.ReadVersionAttribute();
        this.ConstructibleElementName = reader.GetAttribute("ConstructibleElementName");
        base.ReadXml(reader);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | {1,40}", "Wonder", this.ConstructibleElementName);
    }

    public void Tick(float globalMotivation, float localOpportunity)
    {
        // In the Reset or Pending state, interest is refreshed, the timeout is set to 1 and the
        // state becomes Pending, so a reset message enters evaluation again.
        if (base.EvaluationState == EvaluableMessage.EvaluableMessageState.Reset || base.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending)
        {
            base.SetInterest(globalMotivation, localOpportunity);
            base.TimeOut = 1;
            base.EvaluationState = EvaluableMessage.EvaluableMessageState.Pending;
            return;
        }
        // Obtaining keeps its state and only gets fresh interest and timeout; every other state is
        // left unchanged.
        if (base.EvaluationState == EvaluableMessage.EvaluableMessageState.Obtaining)
        {
            base.SetInterest(globalMotivation, localOpportunity);
            base.TimeOut = 1;
        }
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        int empireVersion = writer.WriteVersionAttribute(3);
        writer.WriteAttributeString<StaticString>("ConstructibleElementName", this.ConstructibleElementName);
        base.WriteXml(writer);
    }
}
