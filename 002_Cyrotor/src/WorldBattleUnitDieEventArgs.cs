/*
 * Event data naming the battle unit that died.
 */
using System;

public class WorldBattleUnitDieEventArgs : EventArgs
{
	public WorldBattleUnitDieEventArgs(WorldBattleUnit deadUnit)
	{
		this.DeadUnit = deadUnit;
	}

	public WorldBattleUnit DeadUnit { get; protected set; }
}
