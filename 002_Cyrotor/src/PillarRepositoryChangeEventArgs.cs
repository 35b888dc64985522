/*
 * Tells PillarRepositoryChange subscribers whether a pillar was added or removed, and which GUID,
 * as a raw ulong, it concerned.
 */
using System;

public class PillarRepositoryChangeEventArgs : EventArgs
{
    public PillarRepositoryChangeEventArgs(PillarRepositoryChangeAction action, ulong pillarGUID)
    {
        this.Action = action;
        this.PillarGUID = pillarGUID;
    }

    public PillarRepositoryChangeAction Action { get; private set; }

    public ulong PillarGUID { get; private set; }
}
