/// <summary>
/// Game event carrying one Quest for an empire under the static name "EventQuestBegun".
/// </summary>
public class EventQuestBegun : Cyrotor.Unity.Event.GameEvent
{
	public Quest Quest { get; private set; }
	public static Cyrotor.StaticString Name = "EventQuestBegun";

	public EventQuestBegun(Empire empire, Quest quest)
		: base(empire, EventQuestBegun.Name, new object[0])
	{
		this.Quest = quest;
	}
}
