/*
 * Event data for EncounterRepositoryChange, telling whether the encounter with this GUID was added
 * or removed.
 */
using System;

public class EncounterRepositoryChangeEventArgs : EventArgs
{
	public EncounterRepositoryChangeAction Action { get; private set; }

	public ulong EncounterGUID { get; private set; }

	public EncounterRepositoryChangeEventArgs(EncounterRepositoryChangeAction action, ulong encounterGUID)
	{
		Action = action;
		EncounterGUID = encounterGUID;
	}
}
