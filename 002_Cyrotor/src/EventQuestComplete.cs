/// <summary>
/// Game event carrying one Quest for an empire under the static name "EventQuestComplete".
/// </summary>
public class EventQuestComplete : Cyrotor.Unity.Event.GameEvent
{
	public Quest Quest { get; private set; }
	public static Cyrotor.StaticString Name = "EventQuestComplete";

	public EventQuestComplete(Empire empire, Quest quest)
		: base(empire, EventQuestComplete.Name, new object[0])
	{
		this.Quest = quest;
	}
}
