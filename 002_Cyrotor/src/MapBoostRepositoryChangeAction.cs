/// <summary>
/// Undefined is 3, so a default value of 0 reads as Add, not as Undefined.
/// </summary>
public enum MapBoostRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
