using UnityEngine;

/// <summary>
/// A mouse button event as the AgeManager hands it to a control: which button (0 left, 1 right,
/// 2 middle) and where the cursor was, in GUI pixels from the top left.
/// </summary>
public class AgeMouseEventData
{
	public int MouseButtonIndex;

	public Vector2 Cursor;
}
