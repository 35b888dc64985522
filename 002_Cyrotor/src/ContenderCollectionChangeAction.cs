/// <summary>
/// Kind of change to a contender collection: Add, Remove, Clear or Undefined.
/// </summary>
public enum ContenderCollectionChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
