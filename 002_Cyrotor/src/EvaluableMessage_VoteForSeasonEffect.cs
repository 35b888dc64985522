/*
 * Empire-layer message through which the AI bids on the season effect named by
 * SeasonEffectReference and tracks a vote count. Refresh is the repeated update: it renews the
 * timeout and the interest and feeds cost and turn gain into the base buy evaluation. Both fields
 * are saved as attributes before the base data.
 */
using Cyrotor;
using Cyrotor.Unity.AI;

public class EvaluableMessage_VoteForSeasonEffect : EvaluableMessage
{
    public EvaluableMessage_VoteForSeasonEffect(StaticString seasonEffectReference, int timeout, StaticString accountTag)
        : base(BlackboardLayerID.Empire, timeout, accountTag)
    {
        this.SeasonEffectReference = seasonEffectReference;
    }

    public EvaluableMessage_VoteForSeasonEffect()
        : base(BlackboardLayerID.Empire)
    { }

    public StaticString SeasonEffectReference { get; private set; }

    public int VoteCount { get; set; }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.SeasonEffectReference = reader.GetAttribute<string>("SeasonEffectReference");
        this.VoteCount = reader.GetAttribute<int>("VoteCount");
        base.ReadXml(reader);
    }

    public void Refresh(float globalMotivation, float localOpportunity, float cost, int turnGain)
    {
        // The timeout is reset to 1 on every refresh, whatever value the constructor was given.
        base.TimeOut = 1;
        base.SetInterest(globalMotivation, localOpportunity);
        // The evaluation is tagged VoteForSeasonEffect and passes zero for the remaining ID and
        // value arguments.
        base.UpdateBuyEvaluation("VoteForSeasonEffect", 0UL, cost, turnGain, 0f, 0UL);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        // VoteCount is not part of the summary.
        return string.Format("{0,20} | Season effect {1} ", "SeasonEffectVote", this.SeasonEffectReference);
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<string>("SeasonEffectReference", this.SeasonEffectReference);
        writer.WriteAttributeString<int>("VoteCount", this.VoteCount);
        base.WriteXml(writer);
    }
}
