/// <summary>
/// Assignment tag: Nothing, TemporaryAssigned or Assigned, with Nothing as zero.
/// </summary>
public enum Tag
{
	Nothing,
	TemporaryAssigned,
	Assigned
}
