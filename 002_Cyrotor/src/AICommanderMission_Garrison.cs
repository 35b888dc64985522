using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// Keeps an army in the city of RegionTarget, as its garrison, while the commander's empire owns
/// the city. The army asked for is as strong as the strongest force that may come into the region
/// (times the share asked, MinimumNeededArmyFulfillement).
/// </summary>
public class AICommanderMission_Garrison : AICommanderMissionWithRequestArmy, IXmlSerializable
{
	public AICommanderMission_Garrison()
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

	public override void ReadXml(XmlReader reader)
	{
		int regionIndex = reader.GetAttribute<int>("RegionTargetIndex");
		this.RegionTarget = AICommanderMission_Garrison.GetRegion(regionIndex);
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

	/// <summary>
	/// The region of that index in the world; null for -1.
	/// </summary>
	internal static Region GetRegion(int regionIndex)
	{
		if (regionIndex < 0)
		{
			return null;
		}
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null);
		global::Game game = gameService.Game as global::Game;
		Diagnostics.Assert(game != null && game.World != null);
		return game.World.Regions[regionIndex];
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
