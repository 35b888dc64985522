/// <summary>
/// A player's state, numbered from Unset at 0 to InEncounter at 3.
/// </summary>
public enum PlayerState
{
	Unset,
	Ready,
	Playing,
	InEncounter
}
