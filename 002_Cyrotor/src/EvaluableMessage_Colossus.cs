/*
 * Adds only a null-guarded design swap and a short summary to the shared unit-design request base,
 * which does all construction and state handling.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;

[Tag("AI")]
public class EvaluableMessage_Colossus : EvaluableMessageWithUnitDesign
{
    public EvaluableMessage_Colossus()
    {
    }

    public EvaluableMessage_Colossus(HeuristicValue globalMotivation, HeuristicValue localOpportunity, UnitDesign unitDesign, int wantedTurn, int timeout, StaticString accountTag) : base(globalMotivation, localOpportunity, unitDesign, wantedTurn, timeout, accountTag)
    {
    }

    /// <summary>
    /// Only assigns when the passed design is non-null.
    /// </summary>
    public void ResetUnitDesign(UnitDesign unitDesign)
    {
        if (unitDesign != null)
        {
            this.UnitDesign = unitDesign;
        }
    }

    public override string Summary(Empire empire, Blackboard blackboard)
    {
        // Only the wanted turn is printed, so two colossus requests for different designs look the
        // same in this summary.
        return string.Format("{0,20} | WantedTurn {1,-10} ", "ColossusRequest", this.WantedTurn);
    }
}
