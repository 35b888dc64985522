/*
 * Tells GameEntityRepositoryChange handlers which change happened and gives the raw ulong GUID of
 * the affected entity.
 */
using System;

public class GameEntityRepositoryChangeEventArgs : EventArgs
{
	public GameEntityRepositoryChangeAction Action
	{
		get;
		private set;
	}

	public ulong GameEntityGuid
	{
		get;
		private set;
	}

	public GameEntityRepositoryChangeEventArgs(GameEntityRepositoryChangeAction action, ulong gameEntityGuid)
	{
		Action = action;
		GameEntityGuid = gameEntityGuid;
	}
}
