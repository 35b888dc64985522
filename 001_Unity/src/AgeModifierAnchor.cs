using UnityEngine;

/// <summary>
/// Moves its element's attached sides: the left and right pixel offsets go from their start to
/// their end values when their Animate flag is set.
/// </summary>
public class AgeModifierAnchor : AgeModifier
{
	public bool AnimateLeftOffset;
	public bool AnimateRightOffset;

	public float StartLeftOffset;
	public float EndLeftOffset;
	public float StartRightOffset;
	public float EndRightOffset;

	protected override void Apply(float ratio)
	{
		if (this.AnimateLeftOffset)
		{
			this.AgeTransform.PixelOffsetLeft = Mathf.Lerp(this.StartLeftOffset, this.EndLeftOffset, ratio);
		}

		if (this.AnimateRightOffset)
		{
			this.AgeTransform.PixelOffsetRight = Mathf.Lerp(this.StartRightOffset, this.EndRightOffset, ratio);
		}
	}
}
