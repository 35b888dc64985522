/*
 * Carries an event's synchronization state, an integer cooling-off period and an optional
 * player-in-transition flag. All three are set only by the constructor. The flag is null when not
 * supplied.
 */
using System;

public class SynchronizationStateChangedArgs : EventArgs
{
	public SynchronizationStateChangedArgs(SynchronizationState syncState, int coolingOffPeriod, bool? playerInTransition = null)
	{
		this.SyncState = syncState;
		this.CoolingOffPeriod = coolingOffPeriod;
		this.PlayerInTransition = playerInTransition;
	}

	public SynchronizationState SyncState
	{
		get;
		private set;
	}

	public int CoolingOffPeriod
	{
		get;
		private set;
	}

	public bool? PlayerInTransition
	{
		get;
		private set;
	}
}
