/// <summary>
/// Undefined is 3, so a default value of 0 reads as Add.
/// </summary>
public enum PillarRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
