/// <summary>
/// Cost mode of a construction: Normal, Instant or AtEnd.
/// </summary>
public enum ConstructionCostMode
{
	Normal,
	Instant,
	AtEnd
}
