using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// Breaks the siege of the city of RegionTarget: an army as strong as the besiegers (times the
/// share asked, MinimumNeededArmyFulfillement) comes to attack them, until the city is no longer
/// besieged or no longer the commander's empire's.
/// </summary>
public class AICommanderMission_GarrisonBreakSiege : AICommanderMission_DefenseDefault
{
	public override WorldPosition GetTargetPositionForTheArmy()
	{
		if (this.RegionTarget == null || this.RegionTarget.City == null)
		{
			return WorldPosition.Invalid;
		}
		District district = this.RegionTarget.City.GetValidDistrictToTarget(null);
		return (district != null) ? district.WorldPosition : this.RegionTarget.City.WorldPosition;
	}

	protected override void GetNeededArmyPower(out float minMilitaryPower, out bool isMaxPower, out bool perUnitTest)
	{
		isMaxPower = false;
		perUnitTest = false;
		minMilitaryPower = this.intelligenceAIHelper.EvaluateMilitaryPowerOfBesieger(this.Commander.Empire, this.RegionTarget.Index) * this.MinimumNeededArmyFulfillement;
	}

	protected override int GetNeededAvailabilityTime()
	{
		return 3;
	}

	/// <summary>
	/// Done once the city is no longer besieged, or no longer the commander's empire's.
	/// </summary>
	protected override bool IsMissionCompleted()
	{
		City city = (this.RegionTarget != null) ? this.RegionTarget.City : null;
		return city == null || city.Empire != this.Commander.Empire || city.BesiegingEmpire == null;
	}

	/// <summary>
	/// The army attacks the besiegers (army mission BreakSiege, given the region).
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
		return this.TryCreateArmyMission("BreakSiege", parameters);
	}
}
