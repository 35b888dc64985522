/// <summary>
/// Game event with no payload beyond the empire and its static name.
/// </summary>
public class EventSeaDemonsOceanicHub : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSeaDemonsOceanicHub";

	public EventSeaDemonsOceanicHub(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventSeaDemonsOceanicHub.Name, new object[0])
	{
	}
}
