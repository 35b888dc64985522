/// <summary>
/// Plain data for a road: end regions, movement capacity and positions.
/// </summary>
public class Road
{
	public short FromRegion { get; set; }

	public PathfindingMovementCapacity PathfindingMovementCapacity { get; set; }

	public short ToRegion { get; set; }

	public WorldPosition[] WorldPositions { get; set; }
}
