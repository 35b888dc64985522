/*
 * Requests a single unit of a given design through the shared unit-design base. It adds a
 * null-guarded design swap and a summary that shows both the wanted turn and the design name.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;

[Tag("AI")]
public class EvaluableMessage_SolitaryUnit : EvaluableMessageWithUnitDesign
{
    public EvaluableMessage_SolitaryUnit()
    {
    }

    public EvaluableMessage_SolitaryUnit(HeuristicValue globalMotivation, HeuristicValue localOpportunity, UnitDesign unitDesign, int wantedTurn, int timeout, StaticString accountTag) : base(globalMotivation, localOpportunity, unitDesign, wantedTurn, timeout, accountTag)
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
        // Reads UnitDesign.Name directly, so the message needs a design before it can be
        // summarised.
        return string.Format("{0,20} | WantedTurn {1,-10}, Unit {2} ", "SolitaryUnit", this.WantedTurn, this.UnitDesign.Name);
    }
}
