/// <summary>
/// Player repository changes: Add, Remove or Change.
/// </summary>
public enum PlayerRepositoryChangeAction
{
	Add,
	Remove,
	Change
}
