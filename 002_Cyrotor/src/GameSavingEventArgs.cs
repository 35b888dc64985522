/*
 * Event data that carries one archive, settable only by its constructor.
 */
using Cyrotor.IO;
using System;

public class GameSavingEventArgs : EventArgs
{
	public Archive Archive { get; private set; }

	public GameSavingEventArgs(Archive archive)
	{
		this.Archive = archive;
	}
}
