using UnityEngine;

/// <summary>
/// An area that only tells whether the mouse is over it: entering and leaving send
/// OnHoverMethod to OnHoverObject with the area's game object, which reads Hovered.
/// </summary>
[ExecuteInEditMode]
public class AgeControlHoverArea : AgeControl
{
	public GameObject OnHoverObject;
	public string OnHoverMethod = string.Empty;

	public bool Hovered { get; private set; }

	public override void MouseEnter(Vector2 cursor)
	{
		this.SetHovered(true);
		base.MouseEnter(cursor);
	}

	public override void MouseLeave(Vector2 cursor)
	{
		this.SetHovered(false);
		base.MouseLeave(cursor);
	}

	private void SetHovered(bool hovered)
	{
		if (this.Hovered != hovered)
		{
			this.Hovered = hovered;
			if (this.OnHoverObject != null && !string.IsNullOrEmpty(this.OnHoverMethod))
			{
				this.OnHoverObject.SendMessage(this.OnHoverMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}
	}
}
