/*
 * Binds a float option to a slider row. Initialize copies the range and step from the option's
 * slider attribute and picks a display format. RefreshContent pushes the stored value into the
 * slider, and dragging or releasing writes the value back and notifies the parent panel.
 */
using Cyrotor;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Options;
using UnityEngine;


public class OptionAttributeSlider : OptionAttributeItem
{
	public AgeControlMouseCaptureArea SliderContainer;
	public AgeControlSlider Slider;

	/// <summary>
	/// True only for a 0..1 range with a step of at most 0.01, which is shown as a percentage, so
	/// 0.25 reads as 25%.
	/// </summary>
	private bool IsPercentage
	{
		get
		{
			return this.Slider.MinValue == 0f && this.Slider.MaxValue == 1f && this.Slider.Increment <= 0.01f;
		}
	}

	public override void Initialize(Option option, OptionsModalPanel parent)
	{
		base.Initialize(option, parent);
		var type = Option.OptionTypeAttribute as OptionTypeSliderAttribute;
		Diagnostics.Assert(type != null);
		this.Slider.MinValue = type.MinValue;
		this.Slider.MaxValue = type.MaxValue;
		this.Slider.Increment = type.Increment;
		if (this.IsPercentage)
		{
			this.Slider.ValueFormat = "#####0%";
		}
		else if (this.Slider.MaxValue < 100f)
		{
			if (this.Slider.MaxValue < 10f)
			{
				this.Slider.ValueFormat = "#####0.00";
			}
			else
			{
				this.Slider.ValueFormat = "#####0.0";
			}
		}
		else
		{
			this.Slider.ValueFormat = "#####0";
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.Slider.CurrentValue = this.Option.GetValue<float>();
	}

	/// <summary>
	/// Clicking the container jumps the value to the cursor position, then replays a button-0 press
	/// on the slider itself.
	/// </summary>
	private void OnMouseDown(GameObject obj)
	{
		Rect renderedPosition = this.SliderContainer.AgeTransform.GetRenderedPosition();
		float clickFraction = (AgeManager.Instance.Cursor.x - renderedPosition.x) / renderedPosition.width;
		// Maps the click's x fraction across the range, offset by MinValue; for example, a click at
		// 0.25 on 0..200 gives 50.
		this.Slider.CurrentValue = this.Slider.MinValue + clickFraction * (this.Slider.MaxValue - this.Slider.MinValue);
		AgeMouseEventData ageMouseEventData = default(AgeMouseEventData);
		this.Slider.MouseEnter(AgeManager.Instance.Cursor);
		ageMouseEventData.Cursor = AgeManager.Instance.Cursor;
		ageMouseEventData.MouseButtonIndex = 0;
		this.Slider.MouseDown(ageMouseEventData);
	}

	private void OnSliderReleasedCB(GameObject obj)
	{
		this.Option.Value = this.Slider.CurrentValue;
		this.parent.OnOptionChanged(this.Option);
	}

	private void OnSliderDraggedCB(Vector2 offset)
	{
		this.Option.Value = this.Slider.CurrentValue;
		this.parent.OnOptionChanged(this.Option);
	}
}
