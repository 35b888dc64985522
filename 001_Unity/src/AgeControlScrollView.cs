using UnityEngine;

/// <summary>
/// A scrolled area: the VirtualArea, child of the Viewport, holds the content and moves up and
/// down inside it (its Y goes from 0 to the viewport's height less its own). The wheel scrolls by
/// WheelStep pixels a notch; the vertical scroll bar is shown only when the content is higher than
/// the viewport.
/// </summary>
[ExecuteInEditMode]
public class AgeControlScrollView : AgeControl
{
	public AgeTransform Viewport;

	public AgeTransform VirtualArea;

	public AgeControl VerticalScrollBar;

	public float WheelStep = 40f;

	/// <summary>
	/// Scrolls to the top of the content.
	/// </summary>
	public void ResetUp()
	{
		this.OnPositionRecomputed();
		if (this.VirtualArea != null)
		{
			this.VirtualArea.Y = 0f;
		}
	}

	/// <summary>
	/// Scrolls to the bottom of the content.
	/// </summary>
	public void ResetDown()
	{
		this.OnPositionRecomputed();
		if (this.VirtualArea != null)
		{
			this.VirtualArea.Y = this.LowestY();
		}
	}

	/// <summary>
	/// Scrolls just enough for the child, somewhere in the content, to be wholly in view.
	/// </summary>
	public void EnsureChildIsVerticallyVisible(AgeTransform child)
	{
		if (child == null || this.VirtualArea == null || this.Viewport == null)
		{
			return;
		}

		Rect childPosition;
		Rect areaPosition;
		child.ComputeGlobalPosition(out childPosition);
		this.VirtualArea.ComputeGlobalPosition(out areaPosition);
		float top = childPosition.y - areaPosition.y;
		float bottom = top + childPosition.height;
		float y = this.VirtualArea.Y;
		if (top + y < 0f)
		{
			y = -top;
		}
		else if (bottom + y > this.Viewport.Height)
		{
			y = this.Viewport.Height - bottom;
		}

		this.VirtualArea.Y = Mathf.Clamp(y, this.LowestY(), 0f);
	}

	/// <summary>
	/// Keeps the content in range after it or the viewport changed size.
	/// </summary>
	public override void OnPositionRecomputed()
	{
		base.OnPositionRecomputed();
		if (this.VirtualArea == null || this.Viewport == null)
		{
			return;
		}

		this.VirtualArea.Y = Mathf.Clamp(this.VirtualArea.Y, this.LowestY(), 0f);
		if (this.VerticalScrollBar != null && this.VerticalScrollBar.AgeTransform != null)
		{
			this.VerticalScrollBar.AgeTransform.Visible = this.VirtualArea.Height > this.Viewport.Height;
		}
	}

	public override void MouseWheel(float increment)
	{
		if (this.VirtualArea != null && this.Viewport != null)
		{
			this.VirtualArea.Y = Mathf.Clamp(this.VirtualArea.Y + increment * this.WheelStep, this.LowestY(), 0f);
		}

		base.MouseWheel(increment);
	}

	private float LowestY()
	{
		return Mathf.Min(0f, this.Viewport.Height - this.VirtualArea.Height);
	}
}
