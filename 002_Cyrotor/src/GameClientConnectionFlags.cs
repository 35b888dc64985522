/*
 * Combinable client connection flags; Zero and None are both 0, and the download-request flags
 * start at 0x10.
 */
using System;

[Flags]
public enum GameClientConnectionFlags
{
	Zero = 0,
	None = 0,
	PendingConnection = 1,
	DownloadGameRequestReceived = 0x10,
	DownloadGameRequestAcknowledged = 0x20,
	DownloadGameRequestResponded = 0x40,
	DownloadGameRequestComplete = 0x80
}
