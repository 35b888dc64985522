/*
 * Game event telling an empire that the medal tied to a quest was completed.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMedalCompleted : GameEvent
{
	public EventMedalCompleted(Empire empire, Quest quest) : base(empire, EventMedalCompleted.Name, new object[0])
	{
		this.Quest = quest;
	}

	public static new StaticString Name = "EventMedalCompleted";

	public Quest Quest { get; private set; }
}
