/// <summary>
/// Carries no payload besides the empire.
/// </summary>
public class EventSettlerDied : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSettlerDied";

	/// <summary>
	/// The name passed to base is this class's own Name.
	/// </summary>
	public EventSettlerDied(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventSettlerDied.Name, new object[0])
	{
	}
}
