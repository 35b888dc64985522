using System.Globalization;
using UnityEngine;

/// <summary>
/// A slider: pressing and dragging sets CurrentValue from the cursor, between MinValue and
/// MaxValue in steps of Increment; each change sends OnDragMethod to OnDragObject and the release
/// sends OnReleaseMethod to OnReleaseObject, with the slider's game object. Its children are sent
/// "OnApplyText" with the value written with ValueFormat.
/// </summary>
[ExecuteInEditMode]
public class AgeControlSlider : AgeControl
{
	public float MinValue;
	public float MaxValue = 1f;
	public float Increment;
	public string ValueFormat = "#####0";

	public GameObject OnDragObject;
	public string OnDragMethod = string.Empty;
	public string OnDragData = string.Empty;

	public GameObject OnReleaseObject;
	public string OnReleaseMethod = string.Empty;
	public string OnReleaseData = string.Empty;

	[SerializeField]
	private float currentValue;

	private bool dragging;

	public float CurrentValue
	{
		get
		{
			return this.currentValue;
		}

		set
		{
			float newValue = Mathf.Clamp(value, Mathf.Min(this.MinValue, this.MaxValue), Mathf.Max(this.MinValue, this.MaxValue));
			if (this.Increment > 0f)
			{
				newValue = this.MinValue + Mathf.Round((newValue - this.MinValue) / this.Increment) * this.Increment;
			}

			this.currentValue = newValue;
			this.ApplyText();
		}
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0)
		{
			this.dragging = true;
			this.DragTo(mouseEventData.Cursor);
		}

		base.MouseDown(mouseEventData);
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0 && this.dragging)
		{
			this.dragging = false;
			this.DragTo(mouseEventData.Cursor);
			if (this.OnReleaseObject != null && !string.IsNullOrEmpty(this.OnReleaseMethod))
			{
				this.OnReleaseObject.SendMessage(this.OnReleaseMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		base.MouseUp(mouseEventData);
	}

	/// <summary>
	/// The value at a cursor position: along the slider's width.
	/// </summary>
	protected virtual float ValueAt(Vector2 cursor)
	{
		Rect position;
		this.AgeTransform.ComputeGlobalPosition(out position);
		float ratio = (position.width > 0f) ? Mathf.Clamp01((cursor.x - position.x) / position.width) : 0f;
		return this.MinValue + ratio * (this.MaxValue - this.MinValue);
	}

	protected virtual void Update()
	{
		if (this.dragging && AgeManager.Instance != null)
		{
			this.DragTo(AgeManager.Instance.Cursor);
		}
	}

	private void DragTo(Vector2 cursor)
	{
		float previous = this.currentValue;
		this.CurrentValue = this.ValueAt(cursor);
		if (this.currentValue != previous && this.OnDragObject != null && !string.IsNullOrEmpty(this.OnDragMethod))
		{
			this.OnDragObject.SendMessage(this.OnDragMethod, this.gameObject, SendMessageOptions.RequireReceiver);
		}
	}

	private void ApplyText()
	{
		if (this.AgeTransform == null)
		{
			return;
		}

		string text = this.currentValue.ToString(this.ValueFormat, CultureInfo.CurrentCulture);
		System.Collections.Generic.List<AgeTransform> children = this.AgeTransform.GetChildren();
		for (int index = 0; index < children.Count; index++)
		{
			children[index].gameObject.SendMessage("OnApplyText", text, SendMessageOptions.DontRequireReceiver);
		}
	}
}
