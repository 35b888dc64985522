using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Keeps an army in the camp of the city of RegionTarget, as its garrison, while the commander's
/// empire owns the city and the camp stands. The army asked for is as strong as the strongest
/// force that may come into the region, times the share asked (MinimumNeededArmyFulfillement).
/// </summary>
public class AICommanderMission_GarrisonCamp : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public AICommanderMission_GarrisonCamp()
	{
		this.RegionTarget = null;
		this.ForceSourceRegion = -1;
	}

	/// <summary>
	/// The region the army must come from; -1 for any.
	/// </summary>
	public int ForceSourceRegion { get; set; }

	public Region RegionTarget { get; set; }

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
	/// of the needed power asked (a float).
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
		minMilitaryPower = this.intelligenceAIHelper.EvaluateMaxMilitaryPowerOfRegion(this.Commander.Empire, this.RegionTarget.Index) * this.MinimumNeededArmyFulfillement;
	}

	protected override int GetNeededAvailabilityTime()
	{
		return 5;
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
