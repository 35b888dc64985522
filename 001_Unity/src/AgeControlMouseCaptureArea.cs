/// <summary>
/// An area that captures the mouse for a view drawn in it (a 3D viewport): dragging in it sends
/// the moves to OnDragMovedObject, as a drag area does.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class AgeControlMouseCaptureArea : AgeControlDragArea
{
}
