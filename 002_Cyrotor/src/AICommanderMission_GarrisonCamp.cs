using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Keeps an army in the camp of the city of RegionTarget, as its garrison, while the commander's
/// empire owns the city and the camp stands. The army asked for is as strong as the strongest
/// force that may come into the region, times the share asked (MinimumNeededArmyFulfillement).
/// </summary>
public class AICommanderMission_GarrisonCamp : AICommanderMission_DefenseDefault
{
	/// <summary>
	/// The camp to garrison; null when the region's city has none.
	/// </summary>
	public Camp Camp
	{
		get
		{
			return (this.RegionTarget != null && this.RegionTarget.City != null) ? this.RegionTarget.City.Camp : null;
		}
	}

	public override WorldPosition GetTargetPositionForTheArmy()
	{
		Camp camp = this.Camp;
		if (camp == null)
		{
			return WorldPosition.Invalid;
		}
		District district = camp.GetValidDistrictToTarget(null);
		return (district != null) ? district.WorldPosition : camp.WorldPosition;
	}

	/// <summary>
	/// Done once the camp is gone or the city is no longer the commander's empire's.
	/// </summary>
	protected override bool IsMissionCompleted()
	{
		return this.Camp == null || this.RegionTarget.City.Empire != this.Commander.Empire;
	}

	/// <summary>
	/// The army goes into the camp and stays there (army mission DefendCamp, given the region).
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
		return this.TryCreateArmyMission("DefendCamp", parameters);
	}
}
