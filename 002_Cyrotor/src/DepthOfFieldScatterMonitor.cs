/*
 * Each frame, sets the depth-of-field focal length from the FocalLength curve at the camera
 * elevation.
 */
using UnityEngine;

public class DepthOfFieldScatterMonitor : AnimationCurveLayer<DepthOfFieldScatter>
{
    public AnimationCurve FocalLength;

    protected override void Update()
    {
        base.Update();

        this.Target.focalLength = FocalLength.Evaluate(WorldViewCameraController.Elevation);
    }
}
