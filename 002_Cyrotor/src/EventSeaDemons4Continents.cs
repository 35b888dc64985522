/// <summary>
/// Game event with no payload beyond the empire and its static name.
/// </summary>
public class EventSeaDemons4Continents : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSeaDemons4Continents";

	public EventSeaDemons4Continents(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventSeaDemons4Continents.Name, new object[0])
	{
	}
}
