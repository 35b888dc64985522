/*
 * Holds serializable tuning values for moving over the world: drag, axis and edge-scrolling
 * speeds, and an elevation band whose span is derived on read.
 */
using Cyrotor;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

[Serializable]
public class WorldMovementSettings
{
    public MouseButton DragButton;

    public float AxisMoveSpeedCoef = 6f;

    public float DragDelta = 0.1f;

    public float EdgeScrollingSpeedCoef = 5f;

    public float EdgeScrollingSmoothCoef = 0.1f;

    public float EdgeScrollingBorderSize = 1f;

    public bool EnableEdgeScrolling = true;

    public float MinimumElevation = 10f;

    public float MaximumElevation = 400f;

    public float ElevationRange
    {
        get
        {
            // The span never comes out zero or negative: for example, min 10 and max 5 yields
            // Single.Epsilon instead of -5.
            if (this.MinimumElevation >= this.MaximumElevation)
            {
                return Single.Epsilon;
            }

            return this.MaximumElevation - this.MinimumElevation;
        }
    }
}
