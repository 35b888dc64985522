/// <summary>
/// Six placements: four sides, CENTER and SAME, numbered 0 to 5.
/// </summary>
public enum TutorialInstructionPlacement
{
	TOP,
	LEFT,
	BOTTOM,
	RIGHT,
	CENTER,
	SAME
}
