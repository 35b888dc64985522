/*
 * Bit flags for kinds of movement. Ground | Water is 5, and All, at 0x1FFFF, contains every named
 * capacity.
 */
using System;

[Flags]
public enum PathfindingMovementCapacity
{
	None = 0,
	All = 0x1FFFF,
	Ground = 1,
	Air = 2,
	Water = 4,
	RiverSurfer = 8,
	Crusher = 0x10,
	Acrobat = 0x20,
	FrozenWater = 0x40,
	IceWalker = 0x80,
	FrozenRiverSurfer = 0x100,
	FasterWater = 0x200,
	Submersible = 0x400,
	TidalMastery = 0x800,
	IgnoreFlotsam = 0x1000,
	ImprovedRiverSurfer = 0x2000,
	ForestRunner = 0x4000,
	LavaRiverSurfer = 0x8000
}
