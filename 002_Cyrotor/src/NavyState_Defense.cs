/*
 * Navy state that keeps commanders defending where the empire owns a fortress, or where its own
 * cities border a region with no fortress, and sets every other commander Inactive. Its transition
 * check sums the medium-sized armies held by all commanders and the armies wanted by those on
 * Defense. Holding none leads to BuildUp unless a fortress is occupied. Holding spare armies leads
 * to TakeOver when some region can be taken, and to Glory otherwise.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;

public class NavyState_Defense : NavyState
{
	public NavyState_Defense(AILayer_Navy navyLayer)
		: base(navyLayer)
	{
	}

	public static StaticString ReadonlyName = "NavyState_Defense";

	public override StaticString Name
	{
		get
		{
			return NavyState_Defense.ReadonlyName;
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
					if (navyRegionData.ForteressOwned > 0 || (navyRegionData.NumberOfMyCityOnTheBorder > 0 && navyRegionData.RegionFortress.Count == 0))
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Defense;
					}
					else
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Inactive;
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
		DepartmentOfTheInterior agency = base.NavyLayer.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		bool hasOccupiedFortress = agency.OccupiedFortresses.Count > 0;
		int availableArmies = 0;
		float wantedArmies = 0f;
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				availableArmies += navyCommander.NumberOfMediumSizedArmies;
				if (navyCommander.CommanderState == NavyCommander.NavyCommanderState.Defense)
				{
					wantedArmies += navyCommander.WantedNumberOfArmies();
				}
			}
		}
		if (availableArmies == 0)
		{
			// Occupied fortresses keep the state in Defense even with no medium army.
			if (hasOccupiedFortress)
			{
				return false;
			}
			nextStateName = NavyState_BuildUp.ReadonlyName;
			return true;
		}
		else
		{
			bool hasRegionToTakeOver = false;
			for (int j = 0; j < base.NavyLayer.NavyCommanders.Count; j++)
			{
				NavyRegionData navyRegionData = base.NavyLayer.NavyCommanders[j].RegionData as NavyRegionData;
				// A region is takeable only if it has a fortress, its water region is not the
				// empire's, and MayTakeRegionOver is set.
				if (navyRegionData != null && navyRegionData.RegionFortress.Count > 0 && navyRegionData.WaterRegion.Owner != base.NavyLayer.AIEntity.Empire && navyRegionData.MayTakeRegionOver)
				{
					hasRegionToTakeOver = true;
					break;
				}
			}
			if (hasRegionToTakeOver)
			{
				// TakeOver needs strictly more armies than are wanted, so 3 held against 3.0
				// wanted stays here, while the Glory branch accepts equality.
				if (availableArmies > wantedArmies)
				{
					nextStateName = NavyState_TakeOver.ReadonlyName;
					return true;
				}
			}
			else if (availableArmies >= wantedArmies)
			{
				nextStateName = NavyState_Glory.ReadonlyName;
				return true;
			}
			return false;
		}
	}
}
