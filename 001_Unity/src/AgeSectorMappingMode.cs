/// <summary>
/// REGULAR unrolls the texture along the arc; DISC projects it as a disc through the ring.
/// </summary>
public enum AgeSectorMappingMode
{
	REGULAR,
	DISC
}
