/*
 * Tracks an Empire-layer buyout request for a technology reference. The reference is fixed at
 * construction or by loading and saved as a single attribute before the base state. Refresh renews
 * the timeout and interest and records a "Research" buy evaluation from the given cost and turn
 * gain.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_ResearchBuyout : EvaluableMessage
{
    public StaticString TechnologyReference { get; private set; }

    public override void ReadXml(XmlReader reader)
    {
        this.TechnologyReference = (StaticString)reader.GetAttribute<string>("TechnologyReference");
        base.ReadXml(reader);
    }

    public void Refresh(float globalMotivation, float localOpportunity, float cost, int turnGain)
    {
        base.TimeOut = 1;
        base.SetInterest(globalMotivation, localOpportunity);
        // The evaluation carries no element GUID and an opportunity of 0, so two research buyouts
        // differ here only by cost and turn gain.
        this.UpdateBuyEvaluation("Research", (GameEntityGUID)0UL, cost, turnGain, 0f, 0UL);
    }

    public EvaluableMessage_ResearchBuyout() : base(BlackboardLayerID.Empire)
    {
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | Technology {1} ", "ResearchBuyout", this.TechnologyReference);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<string>("TechnologyReference", this.TechnologyReference);
        base.WriteXml(writer);
    }

    public EvaluableMessage_ResearchBuyout(StaticString technologyReference, int timeout, StaticString accountTag) : base(BlackboardLayerID.Empire, timeout, accountTag)
    {
        this.TechnologyReference = technologyReference;
    }
}
