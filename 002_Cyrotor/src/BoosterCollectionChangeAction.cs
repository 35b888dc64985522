/// <summary>
/// Kind of change made to a booster collection; Undefined marks no known action.
/// </summary>
public enum BoosterCollectionChangeAction
{
	Add,
	Remove,
	Undefined
}
