/*
 * Navy state that assigns spare medium-sized armies to capturing fortified water regions the
 * empire does not own. ChooseRegionToTakeOver runs on entry and once per spare army in each
 * Update. Each call puts commanders of owned regions on Defense, sets Inactive those not already
 * taking over a takeable region, and gives Takeover to the best-scoring candidate. The transition
 * check leaves for BuildUp or Defense when no army is held, for Defense when defense wants at
 * least what is held, and for Glory when no region is takeable.
 */
using Cyrotor;
using Cyrotor.Unity.AI.SimpleStateMachine;
using UnityEngine;

public class NavyState_TakeOver : NavyState
{
	public NavyState_TakeOver(AILayer_Navy navyLayer)
		: base(navyLayer)
	{
	}

	public static StaticString ReadonlyName = "NavyState_TakeOver";

	public override StaticString Name
	{
		get
		{
			return NavyState_TakeOver.ReadonlyName;
		}
	}

	public override void Begin()
	{
		base.Begin();
		this.ChooseRegionToTakeOver();
	}

	public override void Update()
	{
		base.Update();
		int numberOfMediumArmyAvailable = 0;
		float MediumArmyWanted = 0f;
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				numberOfMediumArmyAvailable += navyCommander.NumberOfMediumSizedArmies;
				if (navyCommander.CommanderState == NavyCommander.NavyCommanderState.Defense)
				{
					MediumArmyWanted += navyCommander.WantedNumberOfArmies();
				}
			}
		}
		// Nothing is spare when defending commanders want more armies than all commanders hold.
		if (numberOfMediumArmyAvailable < MediumArmyWanted)
		{
			return;
		}
		// Example: 5 held and 2.5 wanted gives ceil(2.5) = 3 spare; each Takeover commander on a
		// still-takeable region then uses one, so one such commander leaves 2 more picks.
		int spareArmies = Mathf.CeilToInt((float)(numberOfMediumArmyAvailable - MediumArmyWanted));
		for (int j = 0; j < base.NavyLayer.NavyCommanders.Count; j++)
		{
			NavyCommander takeoverCommander = base.NavyLayer.NavyCommanders[j] as NavyCommander;
			if (takeoverCommander != null)
			{
				if (takeoverCommander.CommanderState == NavyCommander.NavyCommanderState.Takeover)
				{
					NavyRegionData navyRegionData = takeoverCommander.RegionData as NavyRegionData;
					if (navyRegionData != null)
					{
						if (navyRegionData.RegionFortress.Count > 0 && navyRegionData.WaterRegion.Owner != base.NavyLayer.AIEntity.Empire && navyRegionData.MayTakeRegionOver)
						{
							spareArmies--;
						}
					}
				}
			}
		}
		// Repeated calls pick successive targets, because a commander already set to Takeover on a
		// region with MayTakeRegionOver keeps that state and is no longer a candidate.
		while (spareArmies > 0)
		{
			this.ChooseRegionToTakeOver();
			spareArmies--;
		}
	}

	public override bool NeedToChangeTheCurrentState(out StaticString nextStateName)
	{
		if (base.NeedToChangeTheCurrentState(out nextStateName))
		{
			return true;
		}
		DepartmentOfTheInterior agency = base.NavyLayer.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		bool hasOccupiedFotress = agency.OccupiedFortresses.Count > 0;
		int ArmyAvailable = 0;
		float ArmyWanted = 0f;
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				ArmyAvailable += navyCommander.NumberOfMediumSizedArmies;
				if (navyCommander.CommanderState == NavyCommander.NavyCommanderState.Defense)
				{
					ArmyWanted += navyCommander.WantedNumberOfArmies();
				}
			}
		}
		if (ArmyAvailable == 0)
		{
			if (hasOccupiedFotress)
			{
				nextStateName = NavyState_Defense.ReadonlyName;
			}
			else
			{
				nextStateName = NavyState_BuildUp.ReadonlyName;
			}
			return true;
		}
		// If the armies held are not above those wanted, for example 2 held against 2.5 wanted,
		// the layer goes back to Defense.
		if (ArmyAvailable <= ArmyWanted)
		{
			nextStateName = NavyState_Defense.ReadonlyName;
			return true;
		}
		bool hasRegionToTakeOver = false;
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyRegionData navyRegionData = base.NavyLayer.NavyCommanders[i].RegionData as NavyRegionData;
			if (navyRegionData.RegionFortress.Count > 0 && navyRegionData.WaterRegion.Owner != base.NavyLayer.AIEntity.Empire && navyRegionData.MayTakeRegionOver)
			{
				hasRegionToTakeOver = true;
				break;
			}
		}
		if (!hasRegionToTakeOver)
		{
			nextStateName = NavyState_Glory.ReadonlyName;
			return true;
		}
		return false;
	}

	private void ChooseRegionToTakeOver()
	{
		// Starting from a best score of 0 means only regions scoring above zero can be chosen; -1
		// marks that none was chosen.
		float bestScore = 0f;
		int bestRegionIndex = -1;
		for (int i = 0; i < base.NavyLayer.NavyCommanders.Count; i++)
		{
			NavyCommander navyCommander = base.NavyLayer.NavyCommanders[i] as NavyCommander;
			if (navyCommander != null)
			{
				NavyRegionData navyRegionData = navyCommander.RegionData as NavyRegionData;
				if (navyRegionData != null)
				{
					if (navyRegionData.WaterRegion.Owner == base.NavyLayer.AIEntity.Empire)
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Defense;
					}
					else if (navyCommander.CommanderState != NavyCommander.NavyCommanderState.Takeover || !navyRegionData.MayTakeRegionOver)
					{
						navyCommander.CommanderState = NavyCommander.NavyCommanderState.Inactive;
						if (navyRegionData.RegionFortress.Count > 0 && (float)navyRegionData.RegionScore > bestScore && navyRegionData.MayTakeRegionOver)
						{
							bestScore = (float)navyRegionData.RegionScore;
							bestRegionIndex = navyRegionData.WaterRegionIndex;
						}
					}
				}
			}
		}
		if (bestRegionIndex >= 0)
		{
			// The commander is found again by water region index; the first one in list order with
			// that index gets Takeover.
			NavyCommander chosenCommander = base.NavyLayer.NavyCommanders.Find((BaseNavyCommander match) => match.RegionData.WaterRegionIndex == bestRegionIndex) as NavyCommander;
			if (chosenCommander != null)
			{
				chosenCommander.CommanderState = NavyCommander.NavyCommanderState.Takeover;
			}
		}
	}
}
