/// <summary>
/// Horizontal alignment choice for buttons, with values running RIGHT, CENTER, LEFT from zero.
/// </summary>
public enum ButtonAlignmentMode
{
	RIGHT,
	CENTER,
	LEFT
}
