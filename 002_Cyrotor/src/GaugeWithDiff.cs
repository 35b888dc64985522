/*
 * Draws a horizontal gauge over a fixed range, with a bar running from the zero point to the
 * future value and an overlay marking the change from the current value. Init sets the range and
 * the two tint colours. Init must run before RefreshContent, because every offset divides by
 * maxValue - minValue. A future value at or above zero uses the positive colour, and a value below
 * zero uses the negative colour.
 */
using UnityEngine;

public class GaugeWithDiff : MonoBehaviour
{
	#region Exposed to editor
	public AgeTransform AgeTransform;
	public AgePrimitiveImage CurrentGauge;
	public AgePrimitiveImage FutureDiffGauge;
	public AgePrimitiveImage ThresholdMarker;
	#endregion

	#region Private member
	private float minValue;
	private float maxValue;

	private Color positiveColor;
	private Color negativeColor;
	#endregion

	#region Public methods

	/// <summary>
	/// Prepare the gauge for use
	/// </summary>
	public void Init(float minValue, float maxValue, Color positiveColor, Color negativeColor)
	{
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.positiveColor = positiveColor;
		this.negativeColor = negativeColor;
	}

	/// <summary>
	/// Refreshes the content of item.
	/// </summary>
	public void RefreshContent(float currentValue, float diffValue)
	{
        // Work with clamped values
		float futureValue = Mathf.Clamp(currentValue + diffValue, this.minValue, this.maxValue);
		// For example, with range -10..10, current 8 and diff 5, the future value is clamped to 10
		// and the diff is recomputed as 2.
		currentValue = Mathf.Clamp(currentValue, this.minValue, this.maxValue);

        // Recompute diffValue from clamped values
		diffValue = futureValue - currentValue;

        // Is there an effect or not
		this.FutureDiffGauge.AgeTransform.Visible = (diffValue != 0);

        // Example with range -10..10, width 200, current 4 and diff 3: the bar spans from
        // ToOffsetLeft(0) = 100 to ToOffsetRight(7) = 30. The overlay spans from ToOffsetLeft(4) =
        // 140 to the same 30, which covers 4..7.
        if (futureValue >= 0)
        {
            this.CurrentGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(0);
            this.CurrentGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
            this.CurrentGauge.TintColor = this.positiveColor;
            this.ThresholdMarker.TintColor = this.positiveColor;

            // When the diff is zero, neither branch runs and the hidden overlay keeps its old
            // offsets.
            if (diffValue > 0)
            {
                this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(currentValue);
                this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
            }
            else if (diffValue < 0)
            {
                // A decrease puts the overlay between the lower future value and the current
                // value, so it covers the part of the bar being lost.
                this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
                this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(currentValue);
            }
        }
        else
        {
            // Below zero the bar runs from the future value up to zero, so the left offset moves
            // while the right one stays fixed at zero.
            this.CurrentGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(0);
            this.CurrentGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
            this.CurrentGauge.TintColor = this.negativeColor;
            this.ThresholdMarker.TintColor = this.negativeColor;

            if (diffValue > 0)
            {
                this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(currentValue);
                this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
            }
            else if (diffValue < 0)
            {
                this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
                this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(currentValue);
            }
        }
	}

	#endregion

	/// <summary>
	/// Converts given value to a pixelOffset value that could be used to set the PixelOffsetLeft
	/// </summary>
	private float ToOffsetLeft(float value)
	{
		// Pixel distance from the left edge to the value. With range -10..10 and width 200, value
		// 4 is 70% of the way along, which gives 140.
		float percentValue = (value - this.minValue) / (this.maxValue - this.minValue);
		return this.AgeTransform.Width * percentValue;
	}

	/// <summary>
	/// Converts given value to a pixelOffset value that could be used to set the PixelOffsetRight
	/// </summary>
	private float ToOffsetRight(float value)
	{
		// Pixel distance from the right edge to the value. The same value 4 gives 200 * (1 - 0.7)
		// = 60.
		float percentValue = (value - this.minValue) / (this.maxValue - this.minValue);
		return (this.AgeTransform.Width) * (1.0f - percentValue);
	}
}
