/// <summary>
/// Kind of change to a game entity repository: Add, Remove, Clear or Undefined.
/// </summary>
public enum GameEntityRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
