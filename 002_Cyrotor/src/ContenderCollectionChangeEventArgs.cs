/*
 * Immutable payload describing a change to an encounter's contender collection: the kind of
 * change, the encounter and the contender involved.
 */
using System;
public class ContenderCollectionChangeEventArgs : EventArgs
{
    public ContenderCollectionChangeEventArgs(ContenderCollectionChangeAction action, Encounter encounter, Contender contender)
    {
        this.Action = action;
        this.Contender = contender;
        this.Encounter = encounter;
    }

    public ContenderCollectionChangeAction Action { get; private set; }

    public Contender Contender { get; private set; }

    public Encounter Encounter { get; private set; }
}
