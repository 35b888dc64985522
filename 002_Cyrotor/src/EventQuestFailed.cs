/// <summary>
/// Game event carrying a quest and the rank of its failed step, stored as given without any range
/// check.
/// </summary>
public class EventQuestFailed : Cyrotor.Unity.Event.GameEvent
{
	public Quest Quest { get; private set; }
	public int FailedStepRank { get; private set; }
	public static Cyrotor.StaticString Name = "EventQuestFailed";

	public EventQuestFailed(Empire empire, Quest quest, int failedStepRank)
		: base(empire, EventQuestFailed.Name, new object[0])
	{
		this.Quest = quest;
		this.FailedStepRank = failedStepRank;
	}
}
