/// <summary>
/// The AI's military intelligence: what it knows of the armies' power and how it fills an army
/// request with the units at hand (IIntelligenceAIHelper.FillArmyPattern).
/// </summary>
public partial class Intelligence
{
	/// <summary>
	/// The best mix of units found for an army request.
	/// </summary>
	public class BestRecruitementCombination
	{
	}
}
