/// <summary>
/// An area of world positions, tested and listed against world parameters.
/// </summary>
public interface IPathfindingArea
{
  bool Contains(WorldPosition positionInWorldReference, WorldParameters worldParameters);

  WorldPosition[] GetWorldPositions(WorldParameters worldParameters);
}
