/*
 * Combinable access flags for downloadable content; Available equals Installed, Subscribed and
 * Activated together, and Unsubscribed equals None.
 */
using System;

[Flags]
public enum DownloadableContentAccessibility
{
	None = 0,
	Unsubscribed = 0,
	Installed = 1,
	Subscribed = 2,
	Activated = 4,
	Available = 7,
	Shared = 8,
	Granted = 0x10,
	Temporary = 0x20,
	TemporarilyShared = 0x28,
	TemporarilyGranted = 0x30
}
