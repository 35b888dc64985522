/*
 * Immutable payload for a contender's reinforcement priority change, naming the unit body
 * reference and whether the change is selected or applied, raised through
 * Contender.ReportReinforcementPriorityChange.
 */
using System;
using Cyrotor;

public class BattleReinforcementPriorityChangeEventArgs : EventArgs
{
    public BattleReinforcementPriorityChangeEventArgs(Contender contender, StaticString reinforcementPriority, BattleReinforcementPriorityChangeEventArgs.State state)
    {
        this.Contender = contender;
        this.ReinforcementPriorityUnitBodyDefinitionReference = reinforcementPriority;
        this.ReinforcementPriorityChangeState = state;
    }

    public Contender Contender { get; private set; }

    public StaticString ReinforcementPriorityUnitBodyDefinitionReference { get; private set; }

    public State ReinforcementPriorityChangeState { get; private set; }

    /// <summary>
    /// AnalyseContenderRoundReport in Contender passes Applied after storing the reference;
    /// Selected is available to other callers of the public report method.
    /// </summary>
    public enum  State
    {
        Selected,
        Applied,
    }
}
