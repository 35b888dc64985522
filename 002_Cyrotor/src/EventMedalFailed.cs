/*
 * Game event telling an empire that the medal tied to a quest failed, with the rank of the failed
 * step.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMedalFailed : GameEvent
{
	public EventMedalFailed(Empire empire, Quest quest, int failedStepRank) : base(empire, EventMedalFailed.Name, new object[0])
	{
		this.Quest = quest;
		// The rank is stored unchecked; nothing here limits its range.
		this.FailedStepRank = failedStepRank;
	}

	public static new StaticString Name = "EventMedalFailed";

	public Quest Quest { get; private set; }

	public int FailedStepRank { get; private set; }
}
