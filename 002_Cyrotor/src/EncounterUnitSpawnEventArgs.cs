/*
 * Event data naming the encounter unit that has just been placed on the battlefield.
 */
using System;

public class EncounterUnitSpawnEventArgs : EventArgs
{
	public EncounterUnit EncounterUnit { get; private set; }

	public EncounterUnitSpawnEventArgs(EncounterUnit encounterUnit)
	{
		EncounterUnit = encounterUnit;
	}
}
