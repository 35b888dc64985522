/// <summary>
/// Plain Event rather than a GameEvent, so it carries no empire, only its static name.
/// </summary>
public class EventTutorialInstructionNextClicked : Cyrotor.Unity.Event.Event
{
	public static Cyrotor.StaticString Name = "EventTutorialInstructionNextClicked";

	public EventTutorialInstructionNextClicked()
		: base(EventTutorialInstructionNextClicked.Name, new object[0])
	{
	}
}
