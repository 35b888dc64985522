using UnityEngine;

/// <summary>
/// An area that can be dragged: a press sends OnDragStartedMethod (with the area's game object),
/// each move of the held mouse sends OnDragMovedMethod with the move since the last one (as the
/// cursor's old position less its new one), and the release sends OnDragCompletedMethod.
/// </summary>
[ExecuteInEditMode]
public class AgeControlDragArea : AgeControl
{
	public GameObject OnDragStartedObject;
	public string OnDragStartedMethod = string.Empty;

	public GameObject OnDragMovedObject;
	public string OnDragMovedMethod = string.Empty;

	public GameObject OnDragCompletedObject;
	public string OnDragCompletedMethod = string.Empty;

	private bool dragging;
	private Vector2 lastCursor;

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0)
		{
			this.dragging = true;
			this.lastCursor = mouseEventData.Cursor;
			if (this.OnDragStartedObject != null && !string.IsNullOrEmpty(this.OnDragStartedMethod))
			{
				this.OnDragStartedObject.SendMessage(this.OnDragStartedMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		base.MouseDown(mouseEventData);
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0 && this.dragging)
		{
			this.MoveTo(mouseEventData.Cursor);
			this.dragging = false;
			if (this.OnDragCompletedObject != null && !string.IsNullOrEmpty(this.OnDragCompletedMethod))
			{
				this.OnDragCompletedObject.SendMessage(this.OnDragCompletedMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		base.MouseUp(mouseEventData);
	}

	protected virtual void Update()
	{
		if (this.dragging && AgeManager.Instance != null)
		{
			this.MoveTo(AgeManager.Instance.Cursor);
		}
	}

	private void MoveTo(Vector2 cursor)
	{
		Vector2 offset = this.lastCursor - cursor;
		this.lastCursor = cursor;
		if (offset != Vector2.zero && this.OnDragMovedObject != null && !string.IsNullOrEmpty(this.OnDragMovedMethod))
		{
			this.OnDragMovedObject.SendMessage(this.OnDragMovedMethod, offset, SendMessageOptions.RequireReceiver);
		}
	}
}
