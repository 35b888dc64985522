/// <summary>
/// Where a player is located, with Unset as the zero default.
/// </summary>
public enum PlayerLocation
{
	Unset,
	Local,
	Remote
}
