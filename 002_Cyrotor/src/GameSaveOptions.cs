/*
 * Combinable save options; MemoryOnly includes the Memory bit, so a test for Memory matches both.
 */
using System;

[Flags]
public enum GameSaveOptions
{
	None = 0,
	AutoSave = 1,
	QuickSave = 2,
	Incremental = 0x10,
	Memory = 0x100,
	MemoryOnly = 0x300,
	Threaded = 0x1000,
	Closed = 0x10000
}
