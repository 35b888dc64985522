/*
 * Describes a battle area with a center position, a forward orientation and integer width and
 * height, which is also a pathfinding and world area. Callers test positions for membership or
 * availability and convert them between grid, relative and world spaces.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public interface IBattleZone : IPathfindingArea, IWorldArea
{
	WorldPosition CenterWorldPosition { get; }

	WorldOrientation Forward { get; }

	int Height { get; }

	int Width { get; }

	bool Contains(WorldPosition worldPosition);

	bool IsWorldPositionAvailable(WorldPosition worldPosition);

	bool IsGridPositionAvailable(WorldPosition gridPosition);

	/// <summary>
	/// The six conversion methods cover every ordered pair of grid, relative and world spaces, and
	/// all of them take and return the same WorldPosition type.
	/// </summary>
	WorldPosition ConvertFromGridToWorldPosition(WorldPosition gridPosition);

	WorldPosition ConvertFromGridToRelativePosition(WorldPosition gridPosition);

	WorldPosition ConvertFromRelativeToGridPosition(WorldPosition relativePosition);

	WorldPosition ConvertFromRelativeToWorldPosition(WorldPosition relativePosition);

	WorldPosition ConvertFromWorldToGridPosition(WorldPosition worldPosition);

	WorldPosition ConvertFromWorldToRelativePosition(WorldPosition worldPosition);

	IEnumerable<WorldPosition> GetWorldPositions();
}
