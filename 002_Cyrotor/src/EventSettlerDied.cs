/// <summary>
/// Carries no payload besides the empire.
/// </summary>
public class EventSettlerDied : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventSettlerDied";

	/// <summary>
	/// The name passed to base is EventEncounterEnded.Name, not this class's own Name.
	/// </summary>
	public EventSettlerDied(Cyrotor.Unity.Game.Empire empire)
		: base(empire, EventEncounterEnded.Name, new object[0])
	{
	}
}
