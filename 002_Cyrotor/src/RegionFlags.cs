/*
 * Region bit flags over a uint. Default is 0, and WastesNS | WastesEW is 6.
 */
using System;

[Flags]
public enum RegionFlags : uint
{
	Default = 0u,
	Oceanic = 1u,
	WastesNS = 2u,
	WastesEW = 4u,
	Continent = 8u
}
