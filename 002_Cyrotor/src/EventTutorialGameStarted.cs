/// <summary>
/// Game event with no payload beyond the empire and its static name.
/// </summary>
public class EventTutorialGameStarted : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventTutorialGameStarted";

	public EventTutorialGameStarted(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventTutorialGameStarted.Name, new object[0])
	{
	}
}
