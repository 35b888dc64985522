/// <summary>
/// Game event carrying the name of a quest world effect, whether to add it, an affected empire
/// given as an int, and a Silent flag.
/// </summary>
public class EventQuestGlobalEvent : Cyrotor.Unity.Event.GameEvent
{
	public Cyrotor.StaticString QuestWorldEffectName { get; private set; }
	public bool AddEffect { get; private set; }
	public int AffectedEmpire { get; private set; }
	public bool Silent { get; private set; }
	public static Cyrotor.StaticString Name = "EventQuestGlobalEvent";

	public EventQuestGlobalEvent(Empire empire, Cyrotor.StaticString globalEventName, bool addEffect, int affectedEmpire, bool silent)
		: base(empire, EventQuestGlobalEvent.Name, new object[0])
	{
		// The constructor's globalEventName parameter is stored under the property name
		// QuestWorldEffectName.
		this.QuestWorldEffectName = globalEventName;
		this.AddEffect = addEffect;
		this.AffectedEmpire = affectedEmpire;
		this.Silent = silent;
	}
}
