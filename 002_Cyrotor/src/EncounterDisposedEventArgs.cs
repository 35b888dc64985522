/*
 * Event data carrying the GUID of an encounter that is reported as disposed.
 */
using System;

public class EncounterDisposedEventArgs : EventArgs
{
	public ulong EncounterGUID { get; private set; }

	public EncounterDisposedEventArgs(ulong encounterGUID)
	{
		EncounterGUID = encounterGUID;
	}
}
