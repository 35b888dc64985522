using UnityEngine;

/// <summary>
/// Tilts its element from StartTiltAngle to EndTiltAngle, in degrees.
/// </summary>
public class AgeModifierRotation : AgeModifier
{
	public float StartTiltAngle;

	public float EndTiltAngle;

	protected override void Apply(float ratio)
	{
		this.AgeTransform.TiltAngle = Mathf.Lerp(this.StartTiltAngle, this.EndTiltAngle, ratio);
	}
}
