/*
 * Event data for a change to a battle unit value, carrying the unit, the amount of the change and
 * the resulting value.
 */
using System;

public class WorldBattleUnitDataChangedEventArgs : EventArgs
{
	public WorldBattleUnitDataChangedEventArgs(WorldBattleUnit unit, float diff, float newValue)
	{
		this.BattleUnit = unit;
		this.DiffValue = diff;
		this.NewValue = newValue;
	}

	public WorldBattleUnit BattleUnit { get; private set; }

	public float DiffValue { get; private set; }

	public float NewValue { get; private set; }
}
