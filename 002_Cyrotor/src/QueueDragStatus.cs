/// <summary>
/// Drag states; NONE is 0 and therefore the default.
/// </summary>
public enum QueueDragStatus
{
	NONE,
	ARMED,
	MOVED
}
