/*
 * A unit-design production request that adds nothing to its base class. Both constructors forward
 * everything to the base unchanged.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;

public class EvaluableMessage_SettlerProduction : EvaluableMessageWithUnitDesign
{
    public EvaluableMessage_SettlerProduction(HeuristicValue globalMotivation, HeuristicValue localOpportunity, UnitDesign unitDesign, int wantedTurn, int timeout, StaticString accountTag) : base(globalMotivation, localOpportunity, unitDesign, wantedTurn, timeout, accountTag)
    {
    }

    public EvaluableMessage_SettlerProduction()
    {
    }
}
