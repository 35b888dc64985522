/// <summary>
/// Game event with no payload beyond the empire and its own static name.
/// </summary>
public class EventSeaDemonsJourneyFinished : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSeaDemonsJourneyFinished";

	public EventSeaDemonsJourneyFinished(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventSeaDemonsJourneyFinished.Name, new object[0])
	{
	}
}
