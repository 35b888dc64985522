/*
 * Base for each battle encounter state. It holds the encounter it drives, asserts that the
 * encounter is not null, and drops that reference when disposed with disposing true.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class BattleEncounterState : FiniteState, IDisposable
{
    public BattleEncounterState(BattleEncounter battleEncounter)
    {
        Diagnostics.Assert(battleEncounter != null);
        this.BattleEncounter = battleEncounter;
    }

    protected BattleEncounter BattleEncounter { get; private set; }

    public void Dispose()
    {
        this.Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.BattleEncounter = null;
        }
    }
}
