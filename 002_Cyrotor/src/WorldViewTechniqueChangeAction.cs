/// <summary>
/// Four states, Loaded through Released, numbered 0 to 3 in declared order.
/// </summary>
public enum WorldViewTechniqueChangeAction
{
	Loaded,
	Ready,
	Releasing,
	Released
}
