/// <summary>
/// The direction in which ArrangeChildren lays a table's children out.
/// </summary>
public enum AgeTableSortOrder
{
	TOP_TO_BOTTOM,
	BOTTOM_TO_TOP,
	LEFT_TO_RIGHT,
	RIGHT_TO_LEFT
}
