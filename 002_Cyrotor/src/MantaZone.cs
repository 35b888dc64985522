using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A zone of neighbouring land regions of a continent that one manta army of an empire goes
/// through. A city founded in a region where a manta stands gets its approval bonus, so a zone is
/// worth its regions still without a city (more so those the empire wants to colonize) and those
/// it has still to explore.
/// </summary>
public class MantaZone
{
	private readonly List<AIRegionData> regions = new List<AIRegionData>();

	public MantaZone(Empire empire)
	{
		this.Empire = empire;
	}

	/// <summary>
	/// The empire whose manta goes through the zone.
	/// </summary>
	public Empire Empire { get; private set; }

	public List<AIRegionData> Regions
	{
		get
		{
			return this.regions;
		}
	}

	/// <summary>
	/// The manta army given the zone; null when the zone is free.
	/// </summary>
	public AIData_Army Manta { get; private set; }

	public float MantaZoneScore { get; private set; }

	/// <summary>
	/// Adds a region once (no null).
	/// </summary>
	public void AddRegion(AIRegionData regionData)
	{
		if (regionData == null || this.regions.Contains(regionData))
		{
			return;
		}
		this.regions.Add(regionData);
	}

	/// <summary>
	/// Gives the zone to the army; null frees it.
	/// </summary>
	public void AssignArmy(AIData_Army army)
	{
		this.Manta = army;
	}

	/// <summary>
	/// The sum over the zone's regions of: for a land region without a city, 1 plus the empire's
	/// wish to colonize it; and the share of the region still to explore.
	/// </summary>
	public void UpdateScore()
	{
		float score = 0f;
		for (int index = 0; index < this.regions.Count; index++)
		{
			AIRegionData regionData = this.regions[index];
			if (regionData.Region == null)
			{
				continue;
			}
			if (regionData.Region.IsLand && regionData.Region.City == null)
			{
				score += 1f + regionData.ColonizationPreference;
			}
			score += Mathf.Clamp01(1f - regionData.ExplorationRatio);
		}
		this.MantaZoneScore = score;
	}
}
