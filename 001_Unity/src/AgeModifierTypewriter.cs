using UnityEngine;

/// <summary>
/// Types the text of its element's label: over Duration, more and more of the text is shown.
/// </summary>
public class AgeModifierTypewriter : AgeModifier
{
	private string fullText;

	public override void StartAnimation()
	{
		AgePrimitiveLabel label = this.GetComponent<AgePrimitiveLabel>();
		this.fullText = (label != null) ? AgeLocalizer.Instance.LocalizeString(label.Text) : null;
		base.StartAnimation();
	}

	public override void StartAnimationReverse()
	{
		AgePrimitiveLabel label = this.GetComponent<AgePrimitiveLabel>();
		this.fullText = (label != null) ? AgeLocalizer.Instance.LocalizeString(label.Text) : null;
		base.StartAnimationReverse();
	}

	protected override void Apply(float ratio)
	{
		AgePrimitiveLabel label = this.GetComponent<AgePrimitiveLabel>();
		if (label == null || this.fullText == null)
		{
			return;
		}

		int length = Mathf.Clamp(Mathf.RoundToInt(ratio * this.fullText.Length), 0, this.fullText.Length);
		label.Text = this.fullText.Substring(0, length);
	}
}
