/// <summary>
/// A share of an empire's population given to one specialty; the department of the interior keeps
/// their list (its members are not read by the game's rules here).
/// </summary>
public class SpecializedPopulation
{
	public SpecializedPopulation()
	{
	}
}
