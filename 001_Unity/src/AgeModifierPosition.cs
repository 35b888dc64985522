using UnityEngine;

/// <summary>
/// Moves or resizes its element: each of x, y, width and height whose Animate flag is set goes
/// from its start value to its end value.
/// </summary>
public class AgeModifierPosition : AgeModifier
{
	public bool AnimateX;
	public bool AnimateY;
	public bool AnimateWidth;
	public bool AnimateHeight;

	public float StartX;
	public float EndX;
	public float StartY;
	public float EndY;
	public float StartWidth;
	public float EndWidth;
	public float StartHeight;
	public float EndHeight;

	protected override void Apply(float ratio)
	{
		AgeTransform ageTransform = this.AgeTransform;
		if (this.AnimateX)
		{
			ageTransform.X = Mathf.Lerp(this.StartX, this.EndX, ratio);
		}

		if (this.AnimateY)
		{
			ageTransform.Y = Mathf.Lerp(this.StartY, this.EndY, ratio);
		}

		if (this.AnimateWidth)
		{
			ageTransform.Width = Mathf.Lerp(this.StartWidth, this.EndWidth, ratio);
		}

		if (this.AnimateHeight)
		{
			ageTransform.Height = Mathf.Lerp(this.StartHeight, this.EndHeight, ratio);
		}
	}
}
