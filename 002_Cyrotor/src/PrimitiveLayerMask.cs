/*
 * Bit flags over a ulong naming render layers, one bit each, from Default at 0x1 up to
 * WeatherIcons at bit 37. For example, Terrain | Water is 6.
 */
using System;

[Flags]
public enum PrimitiveLayerMask : ulong
{
	Default = 1uL,
	Terrain = 2uL,
	Water = 4uL,
	Vegetation = 8uL,
	VegetationIcons = 0x10uL,
	Cliff = 0x20uL,
	Cliff2D = 0x40uL,
	Ridge = 0x80uL,
	Decal = 0x100uL,
	RegionLine = 0x200uL,
	LevelLine = 0x400uL,
	RiverLine = 0x800uL,
	Anomaly = 0x1000uL,
	AnomalyFx = 0x2000uL,
	POIIcon = 0x4000uL,
	POI = 0x8000uL,
	POIFx = 0x10000uL,
	WorldConstruction = 0x20000uL,
	WorldConstructionFx = 0x40000uL,
	WorldDistrict = 0x80000uL,
	WorldDistrictFx = 0x100000uL,
	WaterPOIFx = 0x200000uL,
	AreaHexagon = 0x400000uL,
	Marker = 0x800000uL,
	Icons = 0x1000000uL,
	Fids = 0x2000000uL,
	RegionName = 0x4000000uL,
	BattleArrow = 0x8000000uL,
	BattleHealth = 0x10000000uL,
	EdgesOfTheWorld = 0x20000000uL,
	Debug = 0x40000000uL,
	/// <summary>
	/// This value and every one after it is too large for an int, so they need the ulong base type.
	/// </summary>
	WeaponTrail = 0x80000000uL,
	TradeRoute = 0x100000000uL,
	Statistics = 0x200000000uL,
	PackIce = 0x400000000uL,
	Orb = 0x800000000uL,
	WeatherFx = 0x1000000000uL,
	WeatherIcons = 0x2000000000uL
}
