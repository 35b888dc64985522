/*
 * Requests healing for one unit, identified by the base ElementGuid, on the Empire layer with a
 * timeout of 1. Refresh updates interest and a "Heal" buy evaluation priced in dust.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class EvaluableMessage_HealUnit : EvaluableMessage
{
    public EvaluableMessage_HealUnit() : base(BlackboardLayerID.Empire)
    {
    }

    public EvaluableMessage_HealUnit(float globalMotivation, float localOpportunity, GameEntityGUID unit, float dustCost, StaticString accountTag) : base(BlackboardLayerID.Empire, 1, accountTag)
    {
        base.ElementGuid = unit;
        this.Refresh(globalMotivation, localOpportunity, dustCost);
    }

    public void Refresh(float globalMotivation, float localOpportunity, float dustCost)
    {
        // The base parameterless Refresh runs before interest and evaluation are updated.
        this.Refresh();
        // Once the message is Obtained, its interest is frozen, but the buy evaluation below is
        // still updated.
        if (base.EvaluationState != EvaluableMessage.EvaluableMessageState.Obtained)
        {
            base.SetInterest(globalMotivation, localOpportunity);
        }
        // The turn gain is always the maximum, and the local opportunity is passed through as the
        // evaluation's opportunity.
        this.UpdateBuyEvaluation("Heal", (GameEntityGUID)0UL, dustCost, (int)BuyEvaluation.MaxTurnGain, localOpportunity, 0UL);
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        return string.Format("Unit {0,10}", base.ElementGuid);
    }
}
