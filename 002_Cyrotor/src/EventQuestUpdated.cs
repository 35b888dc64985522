/// <summary>
/// Game event carrying one Quest for an empire under the static name "EventQuestUpdated".
/// </summary>
public class EventQuestUpdated : Cyrotor.Unity.Event.GameEvent
{
	public Quest Quest { get; private set; }
	public static Cyrotor.StaticString Name = "EventQuestUpdated";

	public EventQuestUpdated(Empire empire, Quest quest)
		: base(empire, EventQuestUpdated.Name, new object[0])
	{
		this.Quest = quest;
	}
}
