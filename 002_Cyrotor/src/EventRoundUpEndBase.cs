/// <summary>
/// Shared base for round-up end events; it takes the event name from a subclass and stores the
/// targeted city's GUID.
/// </summary>
public class EventRoundUpEndBase : Cyrotor.Unity.Event.GameEvent
{
	public GameEntityGUID TargetedCity { get; private set; }

	public EventRoundUpEndBase(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString eventName, GameEntityGUID targetedCity)
		: base(empire, eventName, new object[0])
	{
		this.TargetedCity = targetedCity;
	}
}
