/*
 * One worker icon inside a workers group. RefreshContent shows the normal or inefficient icon with
 * a matching tooltip, stores the worker type and drag amount, and records the group. The group
 * then receives this icon's enter and leave events, so RefreshContent must run before the pointer
 * reaches the icon.
 */
using UnityEngine;
using Cyrotor;

public class WorkerSymbol : AgeControl
{
	public AgePrimitiveImage		NormalIcon;
	public AgePrimitiveImage		InefficientIcon;
	public int                      DragQuantity;
	public StaticString             WorkerType;
	private WorkersGroup            parent;

	private AgeControlInteractionState interactionState;

	public bool Hovered
	{
		get
		{
			return this.interactionState.Hover;
		}

		set
		{
			// Notifies only on a real change, so setting the same value again does nothing.
			if (this.interactionState.Hover != value)
			{
				this.interactionState.Hover = value;
				base.NotifyChange(this.interactionState);
			}
		}
	}

	public override void MouseEnter(Vector2 cursor)
	{
		base.MouseEnter(cursor);
		this.parent.OnEnterSymbol(this);
	}

	public override void MouseLeave(Vector2 cursor)
	{
		base.MouseLeave(cursor);
		this.parent.OnLeaveSymbol(this);
	}

	public void RefreshContent(bool isInefficient, StaticString workerType, int workersNumber, int dragQuantity, WorkersGroup myParent)
	{
#region Tooltip.
		AgeTooltip tooltip = this.GetComponent<AgeTooltip>();
		if (tooltip != null)
		{
			tooltip.Class    = "Simple";
			tooltip.Content  = isInefficient ? "%InefficientWorkerDescription" : "%ProductiveWorkerDescription";
		}
#endregion

		this.NormalIcon.AgeTransform.Alpha     = isInefficient ? 0f : 1f;
		this.InefficientIcon.AgeTransform.Alpha = isInefficient ? 1f : 0f;

		this.WorkerType = workerType;
		this.DragQuantity = dragQuantity;
		this.Hovered = false;

		this.parent = myParent;
	}

	/// <summary>
	/// Clears both hover and On, then notifies once more; Hovered may already have notified for the
	/// hover change.
	/// </summary>
	private void OnResetInteraction()
	{
		this.Hovered = false;
		this.interactionState.On = false;
		base.NotifyChange(this.interactionState);
	}
}
