/*
 * A generic unit-design production request that adds nothing to its base class. Both constructors
 * pass their arguments straight through.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;

public class EvaluableMessage_UnitProduction : EvaluableMessageWithUnitDesign
{
    public EvaluableMessage_UnitProduction(HeuristicValue globalMotivation, HeuristicValue localOpportunity, UnitDesign unitDesign, int wantedTurn, int timeout, StaticString accountTag) : base(globalMotivation, localOpportunity, unitDesign, wantedTurn, timeout, accountTag)
    {
    }

    public EvaluableMessage_UnitProduction()
    {
    }
}
