/*
 * Event data naming the battle unit whose actions or attack have finished.
 */
using System;

public class WorldBattleUnitActionsFinishedEventArgs : EventArgs
{
	public WorldBattleUnitActionsFinishedEventArgs(WorldBattleUnit unit)
	{
		this.BattleUnit = unit;
	}

	public WorldBattleUnit BattleUnit { get; protected set; }
}
