/// <summary>
/// Chooses the facing of a coastal district improvement. It looks for a city tile of the region's
/// city exactly one step from the target and faces from that tile toward the target. It falls back
/// to East when there is no city or no adjacent city tile.
/// </summary>
[CoastalDistrictImprovementWorldPlacementCursor]
public class CoastalDistrictImprovementDefinition : DistrictImprovementDefinition, IDistrictImprovementWithOrientation
{
	public static readonly string ReadOnlyCategory = "CoastalDistrictImprovement";

	public CoastalDistrictImprovementDefinition()
	{
		base.DistrictType = DistrictType.Improvement;
	}

	WorldOrientation IDistrictImprovementWithOrientation.GetOrientation(Region region, WorldPosition worldPosition, WorldParameters worldParameters)
	{
		if (region.City != null)
		{
			for (int i = 0; i < region.City.Districts.Count; i++)
			{
				// Skips the district that sits on the target tile itself.
				if (!(region.City.Districts[i].WorldPosition == worldPosition))
				{
					if (District.IsACityTile(region.City.Districts[i]))
					{
						int distance = WorldPosition.GetDistance(worldPosition, region.City.Districts[i].WorldPosition, worldParameters.IsCyclicWorld, worldParameters.Columns);
						// The first adjacent city tile in list order wins.
						if (distance == 1)
						{
							return WorldPosition.GetOrientation(region.City.Districts[i].WorldPosition, worldPosition, worldParameters.IsCyclicWorld, worldParameters.Columns);
						}
					}
				}
			}
		}
		return WorldOrientation.East;
	}
}
