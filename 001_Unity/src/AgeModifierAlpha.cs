using UnityEngine;

/// <summary>
/// Fades its element's alpha from StartAlpha to EndAlpha.
/// </summary>
public class AgeModifierAlpha : AgeModifier
{
	public float StartAlpha;

	public float EndAlpha = 1f;

	protected override void Apply(float ratio)
	{
		this.AgeTransform.Alpha = Mathf.Lerp(this.StartAlpha, this.EndAlpha, ratio);
	}
}
