/// <summary>
/// Game event carrying the Village concerned, stored once at construction alongside the empire and
/// the static name.
/// </summary>
public class EventVillagePacified : Cyrotor.Unity.Event.GameEvent
{
	public Village Village { get; private set; }
	public static Cyrotor.StaticString Name = "EventVillagePacified";

	public EventVillagePacified(Cyrotor.Unity.Game.Empire empire, Village village)
		: base(empire, EventVillagePacified.Name, new object[0])
	{
		this.Village = village;
	}
}
