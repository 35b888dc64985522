/// <summary>
/// Kind of change to an encounter repository: Add, Remove, Clear or Undefined.
/// </summary>
public enum EncounterRepositoryChangeAction
{
	Add,
	Remove,
	Clear,
	Undefined
}
