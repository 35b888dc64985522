/*
 * Bit flags that adjust a pathfinding request, one bit each from 0x1 to 0x100000, combined with
 * bitwise OR. For example, IgnoreArmies | IgnoreFogOfWar is 0x11.
 */
using System;

[Flags]
public enum PathfindingFlags
{
	None = 0,
	IgnoreArmies = 1,
	IgnoreOtherEmpireDistrict = 2,
	IgnoreDiplomacy = 4,
	IgnoreEncounterAreas = 8,
	IgnoreFogOfWar = 0x10,
	IgnoreZoneOfControl = 0x20,
	IgnorePOI = 0x40,
	IgnoreMovementCapacities = 0x80,
	IgnoreSieges = 0x100,
	IgnoreDistrict = 0x200,
	IgnoreRoad = 0x400,
	IgnoreCoast = 0x800,
	IgnoreCamouflagedArmies = 0x1000,
	IgnoreSeasonEffects = 0x2000,
	IgnoreFrozenWaters = 0x4000,
	IgnoreTerraformDevices = 0x8000,
	/// <summary>
	/// The path is only shown, not moved along.
	/// </summary>
	Virtual = 0x10000,
	EnterInZoneOfControl = 0x20000,
	CheckIsExploredFrom = 0x40000,
	CheckIncomingRiver = 0x80000,
	CheckTileRestrictionMoveTilevement = 0x100000,
	/// <summary>
	/// As an int, -1 has every bit set, so it contains every named flag, including Virtual and the
	/// Check flags.
	/// </summary>
	IgnoreAll = -1
}
