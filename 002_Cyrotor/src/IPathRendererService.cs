/*
 * Service that renders a world path from a position, refreshes that position, and removes or
 * clears paths.
 */
using Cyrotor.Unity.Framework;

public interface IPathRendererService : IService
{
  void RenderPath(WorldPath worldPath, WorldPosition currentPosition);

  void RefreshCurrentPosition(WorldPath worldPath, WorldPosition newCurrentPosition);

  void RemovePath(WorldPath worldPath);

  void Clear();
}
