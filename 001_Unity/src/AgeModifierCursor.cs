using UnityEngine;

/// <summary>
/// The text cursor of a text field: its element is moved where the field puts the cursor, shown
/// while the field has the focus, and blinks (its alpha goes on and off each Duration).
/// </summary>
public class AgeModifierCursor : AgeModifier
{
	private bool shown;

	protected override void Apply(float ratio)
	{
		this.AgeTransform.Alpha = (this.shown && ratio < 0.5f) ? 1f : 0f;
	}

	protected override void Update()
	{
		base.Update();
		if (this.shown && !this.IsRunning)
		{
			this.StartAnimation();
		}
	}

	/// <summary>
	/// Sent by the text field with the cursor position relative to the field.
	/// </summary>
	private void OnCursorPosition(Vector2 cursorPosition)
	{
		this.AgeTransform.X = cursorPosition.x;
		this.AgeTransform.Y = cursorPosition.y;
	}

	private void OnShowCursor(bool visible)
	{
		this.shown = visible;
		this.AgeTransform.Visible = visible;
		if (visible)
		{
			this.StartAnimation();
		}
		else
		{
			this.Reset();
		}
	}
}
