/*
 * Exposes camera tuning values (elevation angles, azimuth limits, curves and zoom speeds), a
 * generic layer lookup, and calls that update or trim zoom descriptors from a normalized de-zoom
 * value.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

public interface ILayerService : IService
{
	float AngleAtMaximalElevation { get; }

	float AngleAtMinimalElevation { get; }

	float MaxAzimutDeltaAtMaximalElevation { get; }

	float MaxAzimutDeltaAtMinimalElevation { get; }

	AnimationCurve CameraElevationCurve { get; }

	AnimationCurve CameraOrientationCurve { get; }

	AnimationCurve CameraAzimutCurve { get; }

	AnimationCurve CameraSpeedCurve { get; }

	float DeltaAzimut { get; }

	int MaximalHorizontalTilePerScreen { get; }

	int MinimalHorizontalTilePerScreen { get; }

	float ZoomGap { get; }

	float ZoomSmoothSpeed { get; }

	float ZoomSpeedFactor { get; }

	/// <summary>
	/// T is only a constraint: both overloads return Layer, so callers must cast the result to T
	/// themselves.
	/// </summary>
	Layer GetLayer<T>() where T : Layer;

	Layer GetLayer<T>(string layerName) where T : Layer;

	void UpdateZoomDescriptors(float normalizedDeZoom);

	void TrimZoomDescriptors(float maximumNormalizedDeZoom);
}
