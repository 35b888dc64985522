/// <summary>
/// Game event carrying the Village concerned, stored once at construction alongside the empire and
/// the static name.
/// </summary>
public class EventVillageDestroyed : Cyrotor.Unity.Event.GameEvent
{
	public Village Village { get; private set; }
	public static Cyrotor.StaticString Name = "EventVillageDestroyed";

	public EventVillageDestroyed(Cyrotor.Unity.Game.Empire empire, Village village)
		: base(empire, EventVillageDestroyed.Name, new object[0])
	{
		this.Village = village;
	}
}
