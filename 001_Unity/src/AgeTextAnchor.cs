/// <summary>
/// Where a label's lines sit in its rectangle. The Ascend variants centre the first line on its
/// ascender rather than on its whole line height.
/// </summary>
public enum AgeTextAnchor
{
	UpperLeft,
	UpperCenter,
	UpperRight,
	MiddleLeft,
	MiddleCenter,
	MiddleRight,
	LowerLeft,
	LowerCenter,
	LowerRight,
	AscendMiddleLeft,
	AscendMiddleCenter,
	AscendMiddleRight
}
