/*
 * Service that maps between WorldPosition values and Unity Vector3 space, giving 2D and 3D
 * absolute positions, Y and altitude values, and picking queries. It also returns the world patch
 * at a position and the world rectangle.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using UnityEngine;


public interface IGlobalPositionningService : IService
{
	// Properties
	Rect WorldRectangle { get; }

	// Methods
	int FixCyclicInconsistencies(ref Vector3[] waypoints);

	WorldPosition FromRelativeToConstrainedWorldPosition(WorldPosition worldPosition);

	Vector3 Get3DPosition(WorldPosition worldPosition);

	WorldPatch GetWorldPatch(WorldPosition worldPosition);

	float GetAltitudeFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition);

	/// <summary>
	/// altitude is ref, not out, so the caller must initialise it before the call.
	/// </summary>
	bool GetAltitudeWithRadiusFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, float radius, ref float altitude);

	/// <summary>
	/// height and outPickMask are ref, so the caller must initialise both before the call.
	/// </summary>
	bool GetWorldInfoFromAbsoluteWorldPosition(Vector3 absoluteWorldPosition, int pickMask, bool firstHit, ref float height, ref int outPickMask);

	WorldPosition GetWorldPosition(Vector3 position);

	float GetYPosition(Vector3 position);

	Vector3 GetAbsoluteWorldPosition2D(WorldPosition worldPosition);

	Vector3 GetAbsoluteWorldPosition3D(WorldPosition worldPosition);
}
