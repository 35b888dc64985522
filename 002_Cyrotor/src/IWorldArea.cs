/// <summary>
/// A pathfinding area that lists virtual positions and tests intersection and adjacency with
/// another area under the given WorldParameters.
/// </summary>
public interface IWorldArea : IPathfindingArea
{
	WorldPosition[] GetVirtualWorldPositions();

	bool Intersects(IWorldArea otherArea, WorldParameters worldParameters);

	bool IsAdjacent(IWorldArea otherArea, WorldParameters worldParameters);
}
