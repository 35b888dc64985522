/// <summary>
/// Undefined is 3, so a default value of 0 reads as Add.
/// </summary>
public enum QuestRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
