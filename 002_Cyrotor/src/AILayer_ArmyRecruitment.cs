/// <summary>
/// The recruitment of armies for an empire's AI commanders: an army on a mission that matters
/// little may be taken from it.
/// </summary>
public class AILayer_ArmyRecruitment : AILayer
{
	/// <summary>
	/// Whether a commander of that category holds its armies loosely: one of no category, or one
	/// that only explores, patrols or roams.
	/// </summary>
	public static bool IsCommanderMissionNotInteresting(AICommanderMissionDefinition.AICommanderCategory category)
	{
		switch (category)
		{
		case AICommanderMissionDefinition.AICommanderCategory.Undefined:
		case AICommanderMissionDefinition.AICommanderCategory.Exploration:
		case AICommanderMissionDefinition.AICommanderCategory.Patrol:
		case AICommanderMissionDefinition.AICommanderCategory.Roaming:
			return true;
		default:
			return false;
		}
	}
}
