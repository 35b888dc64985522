/// <summary>
/// Game event with no payload beyond the empire and its static name.
/// </summary>
public class EventTechnologyNeeded : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventTechnologyNeeded";

	public EventTechnologyNeeded(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventTechnologyNeeded.Name, new object[0])
	{
	}
}
