/*
 * Pairs a ZoomDescriptor with a minimum and a maximum normalized de-zoom value. The constructor
 * asserts that the descriptor is not null and that the minimum is at most the maximum.
 */
using Cyrotor;
using Cyrotor.Unity.AnimationSystem;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NormalizedDeZoomDescriptor
{
    public NormalizedDeZoomDescriptor(ZoomDescriptor zoomDescriptor, float maximumNormalizedDeZoom, float minimumNormalizedDeZoom)
    {
        Diagnostics.Assert(zoomDescriptor != null);

        ZoomDescriptor = zoomDescriptor;

        Diagnostics.Assert(minimumNormalizedDeZoom <= maximumNormalizedDeZoom);
        MinimumValue = minimumNormalizedDeZoom;
        MaximumValue = maximumNormalizedDeZoom;
    }

    public ZoomDescriptor ZoomDescriptor
    {
        get;
        private set;
    }

    /// <summary>
    /// The public setters can break the minimum-at-most-maximum rule, since it is checked only in
    /// the constructor.
    /// </summary>
    public float MaximumValue
    {
        get;
        set;
    }

    public float MinimumValue
    {
        get;
        set;
    }
}
