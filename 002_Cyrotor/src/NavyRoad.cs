/// <summary>
/// Links two regions by index and records the water region's owner state, a road type by ownership
/// of its ends, and a threat value.
/// </summary>
public class NavyRoad
{
	public NavyRoad()
	{
	}

	public int RegionIndex1 { get; set; }

	public int RegionIndex2 { get; set; }

	public NavyRoad.RegionOwnerState WaterRegionType { get; set; }

	public NavyRoad.WaterRoadTypes RoadType { get; set; }

	public float Threat { get; set; }

	public enum RegionOwnerState
	{
		Neutral,
		Enemy,
		Allied
	}

	public enum WaterRoadTypes
	{
		BothAllied,
		OneAllied,
		OneEnemy,
		BothEnemy,
		BothNeutral
	}
}
