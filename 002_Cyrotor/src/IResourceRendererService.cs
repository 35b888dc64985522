/*
 * Keeps a set of world positions, added or removed one at a time or in bulk, and turns them into a
 * WorldArea. It also sets the highlighted and selected regions by index.
 */
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public interface IResourceRendererService : IService
{
  void Add(WorldPosition worldPosition);

  void Add(IEnumerable<WorldPosition> collection);

  void Clear();

  WorldArea FromPositionsToWorldArea();

  void Remove(WorldPosition worldPosition);

  void Remove(IEnumerable<WorldPosition> collection);

  void SetHighlightRegion(int regionIndex);

  void SetSelectedRegion(int regionIndex);
}
