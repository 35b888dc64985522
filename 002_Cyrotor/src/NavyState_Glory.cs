/*
 * Navy state for when spare armies have no region left to take. Update sets Defense where the
 * region has an owned fortress or more than one own border city, and Harrass where more than one
 * enemy city borders it. Other commanders keep their states. It returns to Defense once any navy
 * region may be taken over and still has fortresses the empire does not own.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;
using System;

public class NavyState_Glory : NavyState
{
	public NavyState_Glory(AILayer_Navy navyLayer)
		: base(navyLayer)
	{
	}

	public static StaticString ReadonlyName = "NavyState_Glory";

	public override StaticString Name
	{
		get
		{
			return NavyState_Glory.ReadonlyName;
		}
	}

	public override void Begin()
	{
		base.Begin();
	}

	public override void Update()
	{
		base.Update();
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				NavyRegionData navyRegionData = navyCommander.RegionData as NavyRegionData;
				if (navyRegionData != null)
				{
					// The checks run in order, so a region with more than one own and more than
					// one enemy border city gets Defense, not Harrass.
					if (navyRegionData.ForteressOwned > 0)
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Defense;
					}
					else if (navyRegionData.NumberOfMyCityOnTheBorder > 1)
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Defense;
					}
					else if (navyRegionData.NumberOfEnemyCityOnTheBorder > 1)
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Harrass;
					}
				}
			}
		}
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		if (base.NeedToChangeTheCurrentState(out nextStateName))
		{
			return true;
		}
		for (int i = 0; i < base.NavyLayer.NavyRegions.Count; i++)
		{
			NavyRegionData navyRegionData = base.NavyLayer.NavyRegions[i] as NavyRegionData;
			if (navyRegionData.MayTakeRegionOver && navyRegionData.ForteressOwned < navyRegionData.RegionFortress.Count)
			{
				nextStateName = NavyState_Defense.ReadonlyName;
				return true;
			}
		}
		return false;
	}
}
