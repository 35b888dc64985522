/*
 * Event data recording only the type of the client state it was built from.
 */
using System;

public class GameClientStateChangeEventArgs : EventArgs
{
	public GameClientStateChangeEventArgs(GameClientState gameClientState)
	{
		this.GameClientStateType = gameClientState.GetType();
	}

	public Type GameClientStateType
	{
		get;
		private set;
	}
}
