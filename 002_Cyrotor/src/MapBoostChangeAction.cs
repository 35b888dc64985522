/// <summary>
/// Add is 0, so a default-initialised value reads as Add.
/// </summary>
public enum MapBoostChangeAction
{
	Add,
	Remove
}
