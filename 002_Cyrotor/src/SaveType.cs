/// <summary>
/// Save kinds stored in a single byte, numbered 0 for InitialGameState to 3 for Victory.
/// </summary>
public enum SaveType : byte
{
	InitialGameState = 0,
	LastAutoSave = 1,
	OnUserRequest = 2,
	Victory = 3
}
