using System;

using UnityEngine;

/// <summary>
/// Serialized camera elevation settings; the angle and elevation pairs set the camera tilt at the
/// two ends of its zoom range.
/// </summary>
[Serializable]
public class WorldElevationSettings
{
    /// <summary>
    /// The invariant angle at maximum elevation.
    /// </summary>
    public float AngleAtMaxElevation = 90f;

    /// <summary>
    /// The variant angle at minimum elevation.
    /// </summary>
    public float AngleAtMinElevation = 50f;

    /// <summary>
    /// The minimum base elevation.
    /// </summary>
    public float MinElevation = 3f;

    /// <summary>
    /// The maximum base elevation.
    /// </summary>
    public float MaxElevation = float.PositiveInfinity;

    /// <summary>
    /// The smoothing curve between the camera angle and the camera base elevation.
    /// </summary>
    public AnimationCurve ZoomAngleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// The smoothing curve between the camera base distance and the elevation.
    /// </summary>
    public AnimationCurve ZoomDistanceCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// The zoom smoothing speed.
    /// </summary>
    public float ZoomSmoothSpeed = 0.2f;

    /// <summary>
    /// The zoom speed coefficient.
    /// </summary>
    public float ZoomSpeedCoef = 10f;
}
