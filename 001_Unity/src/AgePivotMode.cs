/// <summary>
/// The point of its rectangle around which a transform is scaled and tilted.
/// </summary>
public enum AgePivotMode
{
	Center,
	Left,
	Right,
	Top,
	Bottom,
	TopLeft
}
