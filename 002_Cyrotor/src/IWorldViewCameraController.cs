/*
 * A camera controller that exposes zoom, elevation and focus state, and focuses on a world
 * position with two optional flags.
 */
using Cyrotor.Unity.View;

public interface IWorldViewCameraController : ICameraController
{
	float Zoom { get; }

	float Elevation { get; }

	bool IsFocusing { get; }

	void FocusCameraAt(WorldPosition worldPosition, bool forceCenter = false, bool forceNearestOrKeepDistance = true);
}
