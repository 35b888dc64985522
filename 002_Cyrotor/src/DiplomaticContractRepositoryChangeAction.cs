/// <summary>
/// Kind of change to a diplomatic contract repository: Add, Remove, Clear or Undefined.
/// </summary>
public enum DiplomaticContractRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
