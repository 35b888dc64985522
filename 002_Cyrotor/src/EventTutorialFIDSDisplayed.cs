/// <summary>
/// Plain Event rather than a GameEvent, so it carries no empire, only its name.
/// </summary>
public class EventTutorialFIDSDisplayed : Cyrotor.Unity.Event.Event
{
	public static Cyrotor.StaticString Name = "EventTutorialFIDSDisplayed";

	public EventTutorialFIDSDisplayed()
		: base(EventTutorialFIDSDisplayed.Name, new object[0])
	{
	}
}
