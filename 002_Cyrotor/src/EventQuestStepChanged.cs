/// <summary>
/// Game event carrying a quest, its last completed step and its new step as two ints; the
/// constructor stores them without checking their order or range.
/// </summary>
public class EventQuestStepChanged : Cyrotor.Unity.Event.GameEvent
{
	public Quest Quest { get; private set; }
	public int LastCompletedStep { get; private set; }
	public int NewStep { get; private set; }
	public static Cyrotor.StaticString Name = "EventQuestStepChanged";

	public EventQuestStepChanged(Empire empire, Quest quest, int lastCompletedStep, int newStep)
		: base(empire, EventQuestStepChanged.Name, new object[0])
	{
		this.Quest = quest;
		this.LastCompletedStep = lastCompletedStep;
		this.NewStep = newStep;
	}
}
