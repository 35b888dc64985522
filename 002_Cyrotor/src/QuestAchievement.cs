/// <summary>
/// The only member is valued 1, so a default value of 0 matches no named member.
/// </summary>
public enum QuestAchievement
{
	QUEST_COMPLETED_ENDLESSDAY = 1
}
