/// <summary>
/// Builds the PathfindingContext that the pathfinding service's searches and queries take.
/// </summary>
public interface IPathfindingContextProvider
{
  PathfindingContext GenerateContext();
}
