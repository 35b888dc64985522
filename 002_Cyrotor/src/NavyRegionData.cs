/*
 * Holds per-water-region figures that the navy states read when assigning commander roles:
 * fortress counts, border city counts, naval power values, roads and a heuristic score. The
 * constructor starts with no roads and a zero score. DisplayDebug adds this region's score and its
 * commander's status to the base debug output.
 */
using System.Collections.Generic;

public class NavyRegionData : BaseNavyRegionData
{
	public NavyRegionData(Region region)
		: base(region)
	{
		this.NavyRoads = new List<NavyRoad>();
		this.RegionScore = new HeuristicValue(0f);
	}

	public bool MayTakeRegionOver { get; set; }

	public List<NavyRoad> NavyRoads { get; set; }

	public HeuristicValue RegionScore { get; set; }

	public int ForteressOwned { get; set; }

	public float EnemyMaximumNavalPower { get; set; }

	public float EnemyNavalPower { get; set; }

	public float MyNavalPower { get; set; }

	public int NumberOfMyCityOnTheBorder { get; set; }

	public int NumberOfEnemyCityOnTheBorder { get; set; }

	public int NumberOfWaterEnemy { get; set; }

	public int NumberOfMyLandRegionAround { get; set; }

	public override void DisplayDebug()
	{
		base.DisplayDebug();

		RegionScore.Display("Region score {0}", new object[] { RegionScore.Value });

		// RegionCommander may be missing or of another commander type; both cases show the
		// no-commander label.
		NavyCommander regionCommander = RegionCommander as NavyCommander;
		if (regionCommander != null)
		{
			UnityEngine.GUILayout.Label("CommanderState - " + regionCommander.CommanderState.ToString(), new UnityEngine.GUILayoutOption[0]);
			UnityEngine.GUILayout.Label("Priority - " + regionCommander.CommanderArmyNeed(), new UnityEngine.GUILayoutOption[0]);
			UnityEngine.GUILayout.Label("WantedArmy: " + regionCommander.WantedNumberOfArmies() + ", MediumArmyCount: " + regionCommander.NumberOfMediumSizedArmies, new UnityEngine.GUILayoutOption[0]);
		}
		else
		{
			UnityEngine.GUILayout.Label("CommanderState - No commander", new UnityEngine.GUILayoutOption[0]);
		}
	}
}
