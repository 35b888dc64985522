using UnityEngine;

/// <summary>
/// A slider along a spoke of a disc: the spoke points at Angle (degrees, 0 up, clockwise) and
/// runs from MinRadius to MaxRadius, fractions of the half-size of the slider's rectangle.
/// </summary>
[ExecuteInEditMode]
public class AgeControlSliderRadial : AgeControlSlider
{
	public float Angle;
	public float MinRadius;
	public float MaxRadius = 1f;

	protected override float ValueAt(Vector2 cursor)
	{
		Rect position;
		this.AgeTransform.ComputeGlobalPosition(out position);
		Vector2 center = position.center;
		float radians = this.Angle * Mathf.Deg2Rad;
		Vector2 direction = new Vector2(Mathf.Sin(radians) * position.width * 0.5f, -Mathf.Cos(radians) * position.height * 0.5f);
		float length = direction.sqrMagnitude;
		float radius = (length > 0f) ? Vector2.Dot(cursor - center, direction) / length : 0f;
		float ratio = (this.MaxRadius != this.MinRadius) ? Mathf.Clamp01((radius - this.MinRadius) / (this.MaxRadius - this.MinRadius)) : 0f;
		return this.MinValue + ratio * (this.MaxValue - this.MinValue);
	}
}
