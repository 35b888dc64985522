using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// Keeps an army in the city of RegionTarget, as its garrison, while the commander's empire owns
/// the city. The army asked for is as strong as the strongest force that may come into the region
/// (times the share asked, MinimumNeededArmyFulfillement).
/// </summary>
public class AICommanderMission_Garrison : AICommanderMission_DefenseDefault
{
	/// <summary>
	/// The city to garrison; null when the region has none.
	/// </summary>
	public City City
	{
		get
		{
			return (this.RegionTarget != null) ? this.RegionTarget.City : null;
		}
	}

	public override WorldPosition GetTargetPositionForTheArmy()
	{
		City city = this.City;
		if (city == null)
		{
			return WorldPosition.Invalid;
		}
		District district = city.GetValidDistrictToTarget(null);
		return (district != null) ? district.WorldPosition : city.WorldPosition;
	}

	/// <summary>
	/// Done once the region has no city of the commander's empire left to keep.
	/// </summary>
	protected override bool IsMissionCompleted()
	{
		City city = this.City;
		return city == null || city.Empire != this.Commander.Empire;
	}

	/// <summary>
	/// The army goes into the city and stays there (army mission DefendCity, given the region).
	/// </summary>
	protected override bool TryComputeArmyMissionParameter()
	{
		if (this.RegionTarget == null)
		{
			this.Completion = AICommanderMission.AICommanderMissionCompletion.Fail;
			return false;
		}
		this.ArmyMissionParameters.Clear();
		if (this.AIDataArmyGUID == GameEntityGUID.Zero)
		{
			return false;
		}
		List<object> parameters = new List<object>();
		parameters.Add(this.RegionTarget.Index);
		return this.TryCreateArmyMission("DefendCity", parameters);
	}
}
