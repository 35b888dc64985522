/*
 * Immutable payload for the contender, battle action name and new state;
 * Contender.ReportBattleAction builds one each time it raises BattleActionStateChange.
 */
using System;
using Cyrotor;

public class BattleActionStateChangeEventArgs : EventArgs
{
    public BattleActionStateChangeEventArgs(Contender contender, StaticString battleActionName, BattleAction.State battleActionState)
    {
        this.Contender = contender;
        this.BattleActionName = battleActionName;
        this.BattleActionState = battleActionState;
    }

    public Contender Contender { get; private set; }

    public StaticString BattleActionName { get; private set; }

    public BattleAction.State BattleActionState { get; private set; }
}
