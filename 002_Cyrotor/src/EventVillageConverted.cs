/// <summary>
/// Game event carrying the Village concerned, stored once at construction alongside the empire and
/// the static name.
/// </summary>
public class EventVillageConverted : Cyrotor.Unity.Event.GameEvent
{
	public Village Village { get; private set; }
	public static Cyrotor.StaticString Name = "EventVillageConverted";

	public EventVillageConverted(Cyrotor.Unity.Game.Empire empire, Village village)
		: base(empire, EventVillageConverted.Name, new object[0])
	{
		this.Village = village;
	}
}
