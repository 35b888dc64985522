/// <summary>
/// State synchronisation level of a game client; Undefined is zero, then A, B, c.
/// </summary>
public enum GameClientStateSynchronisationLevel
{
	Undefined,
	A,
	B,
	c
}
