/*
 * Acts on mouse release: MouseDown does nothing and MouseUp runs the parent's press handling.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlToggleOnMouseUp : AgeControlToggle
{
	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		base.MouseDown(mouseEventData);
	}
}
