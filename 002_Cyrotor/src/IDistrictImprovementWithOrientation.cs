/// <summary>
/// Gives a WorldOrientation for a region, a world position and world parameters.
/// </summary>
public interface IDistrictImprovementWithOrientation
{
	// Methods
	WorldOrientation GetOrientation(Region region, WorldPosition worldPosition, WorldParameters worldParameters);
}
