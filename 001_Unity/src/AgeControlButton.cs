using UnityEngine;

/// <summary>
/// Push button: a left click (press and release on the button) sends OnActivateMethod to
/// OnActivateObject with the button's game object, and a second click soon after also sends
/// OnDoubleClickMethod to OnDoubleClickObject. Receivers read the data fields from the button.
/// </summary>
[ExecuteInEditMode]
public class AgeControlButton : AgeControl
{
	/// <summary>
	/// Longest time between two clicks that make a double click, in seconds.
	/// </summary>
	public const float DoubleClickDelay = 0.3f;

	public GameObject OnActivateObject;
	public object OnActivateDataObject;
	public string OnActivateMethod = string.Empty;
	public string OnActivateData = string.Empty;

	public GameObject OnDoubleClickObject;
	public string OnDoubleClickMethod = string.Empty;
	public string OnDoubleClickData = string.Empty;

	private AgeControl.AgeControlInteractionState interactionState = new AgeControl.AgeControlInteractionState();
	private float lastClickTime = float.MinValue;

	public override void MouseEnter(Vector2 cursor)
	{
		if (!this.interactionState.Hover)
		{
			this.interactionState.Hover = true;
			this.NotifyChange(this.interactionState);
		}

		base.MouseEnter(cursor);
	}

	public override void MouseLeave(Vector2 cursor)
	{
		if (this.interactionState.Hover || this.interactionState.On)
		{
			this.interactionState.Hover = false;
			this.interactionState.On = false;
			this.NotifyChange(this.interactionState);
		}

		base.MouseLeave(cursor);
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0)
		{
			this.interactionState.On = true;
			this.NotifyChange(this.interactionState);
		}

		base.MouseDown(mouseEventData);
	}

	/// <summary>
	/// A release of the left button after a press on the button activates it.
	/// </summary>
	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0 && this.interactionState.On)
		{
			this.interactionState.On = false;
			this.NotifyChange(this.interactionState);
			this.Activate();
		}

		base.MouseUp(mouseEventData);
	}

	private void Activate()
	{
		float now = Time.realtimeSinceStartup;
		bool doubleClick = now - this.lastClickTime <= AgeControlButton.DoubleClickDelay;
		this.lastClickTime = doubleClick ? float.MinValue : now;
		if (this.OnActivateObject != null && !string.IsNullOrEmpty(this.OnActivateMethod))
		{
			this.OnActivateObject.SendMessage(this.OnActivateMethod, this.gameObject, SendMessageOptions.RequireReceiver);
		}

		if (doubleClick && this.OnDoubleClickObject != null && !string.IsNullOrEmpty(this.OnDoubleClickMethod))
		{
			this.OnDoubleClickObject.SendMessage(this.OnDoubleClickMethod, this.gameObject, SendMessageOptions.RequireReceiver);
		}
	}

	private void OnResetInteraction()
	{
		this.interactionState.Hover = false;
		this.interactionState.On = false;
		this.NotifyChange(this.interactionState);
	}
}
