/// <summary>
/// Game event with no payload beyond the empire and its static name.
/// </summary>
public class EventTechnologyStealed : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventTechnologyStealed";

	public EventTechnologyStealed(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventTechnologyStealed.Name, new object[0])
	{
	}
}
