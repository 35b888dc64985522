/*
 * Records an Empire-layer need tied to a tradable UID. UpdateHeroNeeds is used both by the
 * constructor and on later turns, so each update renews interest, replaces the UID and resets the
 * timeout to 1. Only the UID is saved beyond the base state.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_HeroNeed : EvaluableMessage
{
    public ulong TradableUID { get; set; }

    public EvaluableMessage_HeroNeed() : base(BlackboardLayerID.Empire)
    {
    }

    /// <summary>
    /// The timeout passed to the base is 1, and UpdateHeroNeeds sets it to 1 again.
    /// </summary>
    public EvaluableMessage_HeroNeed(float globalMotivation, float localOpportunity, ulong tradableUID, StaticString accountTag) : base(BlackboardLayerID.Empire, 1, accountTag)
    {
        this.UpdateHeroNeeds(globalMotivation, localOpportunity, tradableUID);
    }

    public override void ReadXml(XmlReader reader)
    {
        this.TradableUID = reader.GetAttribute<ulong>("TradableUID");
        base.ReadXml(reader);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("{0,20} | TradableUID {1,-10} ", "HeroNeed", this.TradableUID);
    }

    /// <summary>
    /// Replaces the UID instead of checking it, so the same message can be moved to a different
    /// tradable.
    /// </summary>
    public void UpdateHeroNeeds(float globalMotivation, float localOpportunity, ulong tradableUID)
    {
        base.SetInterest(globalMotivation, localOpportunity);
        this.TradableUID = tradableUID;
        base.TimeOut = 1;
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<ulong>("TradableUID", this.TradableUID);
        base.WriteXml(writer);
    }
}
