/*
 * Event data for ActionsFinished, carrying the pawn whose actions ended.
 */
using System;


public class WorldBattlePawnActionsFinishedEventArgs : EventArgs
{
	public WorldBattlePawnActionsFinishedEventArgs(WorldBattlePawn pawn)
	{
		BattlePawn = pawn;
	}

	public WorldBattlePawn BattlePawn { get; protected set; }
}
