using UnityEngine;

/// <summary>
/// Tints the primitives of its element after the interaction state of their control: the normal,
/// hover and on colours, blended over Duration. OverrideRGB replaces the colours' RGB, keeping
/// their alpha.
/// </summary>
public class AgeModifierColorSwitch : AgeModifier
{
	public Color NormalColor = Color.white;
	public Color HoverColor = Color.white;
	public Color OnColor = Color.white;

	private Color fromColor = Color.white;
	private Color toColor = Color.white;

	/// <summary>
	/// Gives every colour of the switch the RGB of the given colour.
	/// </summary>
	public void OverrideRGB(Color color)
	{
		this.NormalColor = new Color(color.r, color.g, color.b, this.NormalColor.a);
		this.HoverColor = new Color(color.r, color.g, color.b, this.HoverColor.a);
		this.OnColor = new Color(color.r, color.g, color.b, this.OnColor.a);
		this.fromColor = this.NormalColor;
		this.toColor = this.NormalColor;
		this.Apply(1f);
	}

	public override void OnInteractionChange(AgeControl.AgeControlInteractionState interactionState)
	{
		this.fromColor = this.CurrentColor();
		this.toColor = interactionState.On ? this.OnColor : (interactionState.Hover ? this.HoverColor : this.NormalColor);
		this.StartAnimation();
	}

	protected override void Apply(float ratio)
	{
		Color color = Color.Lerp(this.fromColor, this.toColor, ratio);
		AgePrimitive[] primitives = this.GetComponents<AgePrimitive>();
		for (int index = 0; index < primitives.Length; index++)
		{
			primitives[index].TintColor = color;
		}
	}

	private Color CurrentColor()
	{
		AgePrimitive primitive = this.GetComponent<AgePrimitive>();
		return (primitive != null) ? primitive.TintColor : this.NormalColor;
	}
}
