using System.Collections.Generic;

/// <summary>
/// The AI's military intelligence: what it knows of the armies' power and how it fills an army
/// request with the units at hand (IIntelligenceAIHelper.FillArmyPattern).
/// </summary>
public partial class Intelligence
{
	/// <summary>
	/// The best mix of units found for an army request: the units picked and their power.
	/// </summary>
	public class BestRecruitementCombination
	{
		public BestRecruitementCombination()
		{
			this.Units = new List<Unit>();
		}

		public float MilitaryPower { get; set; }

		public List<Unit> Units { get; private set; }
	}
}
