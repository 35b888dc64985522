/*
 * Immutable payload raised by Contender.ReportStrategyChange, carrying the strategy that was
 * current before the call and the one that replaced it.
 */
using System;
using Cyrotor;

public class BattleTargetingStrategyChangeEventArgs : EventArgs
{
    public BattleTargetingStrategyChangeEventArgs(Contender contender, StaticString oldStrategy, StaticString newStrategy)
    {
        this.Contender = contender;
        this.OldStrategy = oldStrategy;
        this.NewStrategy = newStrategy;
    }

    public Contender Contender { get; private set; }

    public StaticString NewStrategy { get; private set; }

    public StaticString OldStrategy { get; private set; }
}
