/*
 * Carries the repository change action and a contract GUID for listeners; the GUID passed in is
 * stored in EncounterGUID.
 */
using System;

public class DiplomaticContractRepositoryChangeEventArgs : EventArgs
{
    public DiplomaticContractRepositoryChangeEventArgs(DiplomaticContractRepositoryChangeAction action, ulong contractGUID)
    {
        this.Action = action;
        this.EncounterGUID = contractGUID;
    }

    public DiplomaticContractRepositoryChangeAction Action { get; private set; }

    public ulong EncounterGUID { get; private set; }
}
