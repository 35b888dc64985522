using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Breaks the siege of the city of RegionTarget: an army as strong as the besiegers (times the
/// share asked, MinimumNeededArmyFulfillement) comes to attack them, until the city is no longer
/// besieged or no longer the commander's empire's.
/// </summary>
public class AICommanderMission_GarrisonBreakSiege : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public AICommanderMission_GarrisonBreakSiege()
	{
		this.RegionTarget = null;
		this.ForceSourceRegion = -1;
	}

	/// <summary>
	/// The region the army must come from; -1 for any.
	/// </summary>
	public int ForceSourceRegion { get; set; }

	public Region RegionTarget { get; set; }

	public override WorldPosition GetTargetPositionForTheArmy()
	{
		if (this.RegionTarget == null || this.RegionTarget.City == null)
		{
			return WorldPosition.Invalid;
		}
		District district = this.RegionTarget.City.GetValidDistrictToTarget(null);
		return (district != null) ? district.WorldPosition : this.RegionTarget.City.WorldPosition;
	}

	public override void ReadXml(XmlReader reader)
	{
		this.RegionTarget = AICommanderMission_Garrison.GetRegion(reader.GetAttribute<int>("RegionTargetIndex"));
		this.ForceSourceRegion = reader.GetAttribute<int>("ForceSourceRegion");
		this.MinimumNeededArmyFulfillement = reader.GetAttribute<float>("MinimumNeededArmyFulfillement");
		base.ReadXml(reader);
	}

	public override void Release()
	{
		base.Release();
		this.RegionTarget = null;
	}

	public override void SetExtraArmyRequestInformation()
	{
		if (this.requestArmy != null)
		{
			this.requestArmy.ForceSourceRegion = this.ForceSourceRegion;
		}
	}

	/// <summary>
	/// The region; then, optionally, the region the army must come from (an int) and the share
	/// of the besiegers' power asked (a float).
	/// </summary>
	public override void SetParameters(AICommanderMissionDefinition missionDefinition, params object[] parameters)
	{
		base.SetParameters(missionDefinition, parameters);
		this.RegionTarget = parameters[0] as Region;
		if (parameters.Length >= 3)
		{
			this.ForceSourceRegion = (int)parameters[1];
			this.MinimumNeededArmyFulfillement = (float)parameters[2];
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("RegionTargetIndex", (this.RegionTarget != null) ? this.RegionTarget.Index : -1);
		writer.WriteAttributeString<int>("ForceSourceRegion", this.ForceSourceRegion);
		writer.WriteAttributeString<float>("MinimumNeededArmyFulfillement", this.MinimumNeededArmyFulfillement);
		base.WriteXml(writer);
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
