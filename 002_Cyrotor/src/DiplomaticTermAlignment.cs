/// <summary>
/// Whether a diplomatic term is rated Good, Neutral or Bad.
/// </summary>
public enum DiplomaticTermAlignment
{
	Good,
	Neutral,
	Bad
}
