/*
 * Opening navy state that sets every commander Inactive on entry and only decides when to leave.
 * Past a turn limit it moves to BuildUp. Before that, an occupied fortress sends it to Defense.
 * Any medium-sized army sends it to Defense if the empire owns a navy water region, or to TakeOver
 * if not.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class NavyState_EarlyWait : NavyState
{
	public NavyState_EarlyWait(AILayer_Navy navyLayer)
		: base(navyLayer)
	{
	}

	public static StaticString ReadonlyName = "NavyState_EarlyWait";

	public override StaticString Name
	{
		get
		{
			return NavyState_EarlyWait.ReadonlyName;
		}
	}

	public override void Begin()
	{
		base.Begin();
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				navyCommander.CommanderState = NavyCommander.NavyCommanderState.Inactive;
			}
		}
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		if (base.NeedToChangeTheCurrentState(out nextStateName))
		{
			return true;
		}
		float baseTurnLimit = 25f;
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		// The 25-turn limit scales with the game speed multiplier; with a multiplier of 2 the
		// limit is 50, and because the test is strictly greater, the switch happens on turn 51.
		float turnLimit = baseTurnLimit * base.NavyLayer.AIEntity.Empire.GetPropertyValue(SimulationProperties.GameSpeedMultiplier);
		if (endTurnService.Turn > turnLimit)
		{
			nextStateName = NavyState_BuildUp.ReadonlyName;
			return true;
		}

		// The checks below run only while the turn limit has not passed.
		DepartmentOfTheInterior agency = base.NavyLayer.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		bool hasOccupiedFortress = agency.OccupiedFortresses.Count > 0;
		if (hasOccupiedFortress)
		{
			nextStateName = NavyState_Defense.ReadonlyName;
			return true;
		}
		bool hasMediumArmy = false;
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				if (navyCommander.NumberOfMediumSizedArmies > 0)
				{
					hasMediumArmy = true;
					break;
				}
			}
		}
		if (hasMediumArmy)
		{
			bool ownsWaterRegion = base.NavyLayer.NavyRegions.Exists((BaseNavyRegionData match) => match.WaterRegion.Owner == base.NavyLayer.AIEntity.Empire);
			nextStateName = ((!ownsWaterRegion) ? NavyState_TakeOver.ReadonlyName : NavyState_Defense.ReadonlyName);
			return true;
		}
		return false;
	}
}
