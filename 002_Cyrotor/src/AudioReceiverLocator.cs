/*
 * Each LateUpdate, sets this object's local z to GroundDistancePercent times the parent's height
 * divided by the sine of its pitch, using the parent transform cached in Start.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioReceiverLocator : Cyrotor.Unity.Framework.Behaviour
{
    public float GroundDistancePercent;

    private UnityEngine.Transform parentTransform;

    public AudioReceiverLocator()
    {
    }

    protected override System.Collections.IEnumerator Start()
    {
        Cyrotor.Diagnostics.Assert(base.transform != null);
        this.parentTransform = base.transform.parent;
        yield break;
    }

    protected virtual void LateUpdate()
    {
        Cyrotor.Diagnostics.Assert(base.transform != null && this.parentTransform != null);
        float dy;
        Vector3 vector;
        vector = this.parentTransform.position;
        // The cosine of 90 minus the pitch, converted to radians, equals the sine of the pitch:
        // height 10 at pitch 30 gives 10 / 0.5 = 20, and a GroundDistancePercent of 0.5 then puts
        // z at 10.
        dy = vector.y / Mathf.Cos((90f - this.parentTransform.eulerAngles.x) * 0.017453292f);
        base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, dy * this.GroundDistancePercent);
    }
}
