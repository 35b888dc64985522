/// <summary>
/// Whether a player is AI or Human, with Unset as zero.
/// </summary>
public enum PlayerType
{
	Unset,
	AI,
	Human
}
