using UnityEngine;

/// <summary>
/// Scales its element (UniformScale) from StartScale to EndScale.
/// </summary>
public class AgeModifierScale : AgeModifier
{
	public float StartScale = 1f;

	public float EndScale = 1f;

	protected override void Apply(float ratio)
	{
		this.AgeTransform.UniformScale = Mathf.Lerp(this.StartScale, this.EndScale, ratio);
	}
}
