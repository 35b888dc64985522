/*
 * Event data pairing an army with a flag that says whether its units were immolated.
 */
using System;

public class ArmyUnitsImmolatedEventArgs : EventArgs
{
	public ArmyUnitsImmolatedEventArgs(Army army, bool immolated)
	{
		this.Army = army;
		this.UnitImmolated = immolated;
	}
	public Army Army { get; private set; }
	public bool UnitImmolated { get; private set; }
}
