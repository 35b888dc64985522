/// <summary>
/// Six directions numbered 0 to 5; Undefined is -1, and Count equals 6.
/// </summary>
public enum WorldOrientation
{
	Undefined = -1,
	East,
	NorthEast,
	NorthWest,
	West,
	SouthWest,
	SouthEast,
	Count
}
