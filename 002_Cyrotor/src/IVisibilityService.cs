/*
 * Service for per-empire detection, visibility and exploration of world positions, queried either
 * by Empire or by an int bit mask. It raises VisibilityRefreshed, marks positions explored, shares
 * exploration between two empires and accepts notice that an empire's visibility changed.
 */
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IVisibilityService : IService
{
	event VisibilityRefreshedEventHandler VisibilityRefreshed;

	ReadOnlyCollection<IGameEntityWithLineOfSight> LineOfSightEntities { get; }

	/// <summary>
	/// The visibility bits come back as a short, but the bit-mask queries take an int and
	/// SetWorldPositionAsExplored takes a short.
	/// </summary>
	short GetWorldPositionVisibilityBits(WorldPosition worldPosition);

	bool IsWorldPositionDetected(WorldPosition worldPosition, int bits);

	bool IsWorldPositionDetectedFor(WorldPosition worldPosition, Empire empire);

	bool IsWorldPositionExploredFor(WorldPosition worldPosition, Empire empire);

	bool IsWorldPositionExploredFor(WorldPosition worldPosition, int bits);

	bool IsWorldPositionObstructingVision(WorldPosition observerPosition, WorldPosition tilePosition, int observerHeight, bool ignoreFog);

	bool IsWorldPositionVisible(WorldPosition worldPosition, int bits);

	bool IsWorldPositionVisibleFor(WorldPosition worldPosition, Empire empire);

	void SetWorldPositionAsExplored(WorldPosition worldPosition, Empire empire, short bits);

	void ShareExplorationMapBetweenEmpire(Empire empireWhichProvides, Empire empireWhichReceives);

	void NotifyVisibilityHasChanged(Empire empire);
}
