/*
 * Navy state that keeps at most one commander building up forces until there is something to
 * defend or an army to use. Each Update sets every navy commander Inactive, then scores each
 * commander's region and sets the highest scorer to BuildUp. The transition check moves to Defense
 * when the empire occupies any fortress. Otherwise, once any commander holds a medium-sized army,
 * it moves to Defense if the empire owns a navy water region, or to TakeOver if it owns none.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;

public class NavyState_BuildUp : NavyState
{
	public NavyState_BuildUp(AILayer_Navy navyLayer)
		: base(navyLayer)
	{
	}

	public static StaticString ReadonlyName = "NavyState_BuildUp";

	public override StaticString Name
	{
		get
		{
			return NavyState_BuildUp.ReadonlyName;
		}
	}

	public override void Begin()
	{
		base.Begin();
	}

	public override void Update()
	{
		base.Update();
		this.ForceBuildUpCommander();
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		if (base.NeedToChangeTheCurrentState(out nextStateName))
		{
			return true;
		}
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

	private void ForceBuildUpCommander()
	{
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				navyCommander.CommanderState = NavyCommander.NavyCommanderState.Inactive;
			}
		}
		// Because the best score starts at 0 and the index at 0, the first commander is still
		// chosen when no region scores above zero.
		float bestScore = 0f;
		int bestIndex = 0;
		for (int j = 0; j < base.NavyLayer.NavyCommanders.Count; j++)
		{
			NavyCommander candidateCommander = base.NavyLayer.NavyCommanders[j] as NavyCommander;
			if (candidateCommander != null)
			{
				NavyRegionData navyRegionData = candidateCommander.RegionData as NavyRegionData;
				// Example: base score 5 with two own border cities and all three fortresses owned
				// gives 5 + 100 + 20 + 50 = 175; partly owned fortresses add nothing.
				float score = (float)navyRegionData.RegionScore;
				if (navyRegionData.NumberOfMyCityOnTheBorder > 0)
				{
					score += 100f;
					score += navyRegionData.NumberOfMyCityOnTheBorder * 10;
				}
				else if (navyRegionData.NumberOfMyLandRegionAround > 0)
				{
					score += 10f;
				}
				if (navyRegionData.RegionFortress.Count == 0)
				{
					score += 10f;
				}
				else if (navyRegionData.RegionFortress.Count == navyRegionData.ForteressOwned)
				{
					score += 50f;
				}
				if (score > bestScore)
				{
					bestScore = score;
					bestIndex = j;
				}
			}
		}
		// An empty commander list leaves nothing to choose.
		if (bestIndex >= 0 && bestIndex < base.NavyLayer.NavyCommanders.Count)
		{
			NavyCommander chosenCommander = base.NavyLayer.NavyCommanders[bestIndex] as NavyCommander;
			if (chosenCommander != null)
			{
				chosenCommander.CommanderState = NavyCommander.NavyCommanderState.BuildUp;
			}
		}
	}
}
