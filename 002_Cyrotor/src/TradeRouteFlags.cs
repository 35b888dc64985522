/*
 * Trade route bit flags; None is 0, and setting both flags gives 3.
 */
using System;

[Flags]
public enum TradeRouteFlags
{
	None = 0,
	PassingThroughOceanicRegionOfMine = 1,
	PassingThroughOceanicRegionOfSomeAllyOfMine = 2
}
