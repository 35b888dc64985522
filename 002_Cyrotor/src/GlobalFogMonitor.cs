/*
 * Each frame, sets the fog start distance by evaluating the StartDistance curve at the camera
 * controller's current elevation.
 */
using UnityEngine;

public class GlobalFogMonitor : AnimationCurveLayer<CyrotorGlobalFog>
{
    public AnimationCurve StartDistance;

    protected override void Update()
    {
        base.Update();

        if (WorldViewCameraController != null)
        {
            Target.StartDistance = StartDistance.Evaluate(WorldViewCameraController.Elevation);
        }
    }
}
