/// <summary>
/// Game event with no payload beyond the empire and its static name.
/// </summary>
public class EventTradeRoutesUpdated : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventTradeRoutesUpdated";
	public EventTradeRoutesUpdated(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventTradeRoutesUpdated.Name, new object[0])
	{
		
	}
}
