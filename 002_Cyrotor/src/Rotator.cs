/*
 * Spins its object at AngularSpeed degrees per second, scaled by frame time, about its own Axis,
 * or about Axis through the world point Origin when RotateAroundOrigin is set.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

public class Rotator : Cyrotor.Unity.Framework.Behaviour
{
	public bool RotateAroundOrigin;
	public float AngularSpeed;
	public Vector3 Axis = Vector3.up;
	public Vector3 Origin = Vector3.zero;

	// Update is called once per frame
	protected virtual void Update ()
	{
		float angle = Time.deltaTime * AngularSpeed;
		this.ApplyRotation(angle);
	}

	private void ApplyRotation(float angle)
	{
		if (this.RotateAroundOrigin)
		{
			this.transform.RotateAround(this.Origin, this.Axis, angle);
		}
		else
		{
			this.transform.Rotate(this.Axis, angle);
		}
	}
}
