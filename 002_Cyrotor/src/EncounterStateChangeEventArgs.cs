/*
 * Event data that pairs an encounter with an encounter state; only the constructor sets them, and
 * handlers can only read them.
 */
using System;

public class EncounterStateChangeEventArgs : EventArgs
{
    public EncounterStateChangeEventArgs(Encounter encounter, EncounterState encounterState)
    {
        this.Encounter = encounter;
        this.EncounterState = encounterState;
    }

    public Encounter Encounter { get; private set; }
    public EncounterState EncounterState { get; private set; }
}
