/// <summary>
/// Game event carrying an army and its From and To positions; the empire is taken from army.Empire,
/// so the army must not be null.
/// </summary>
public class EventWorldArmyMoveTo : Cyrotor.Unity.Event.GameEvent
{
	public Army Army { get; private set; }
	public WorldPosition From { get; set; }
	public WorldPosition To { get; set; }
	public static Cyrotor.StaticString Name = "EventWorldArmyMoveTo";

	public EventWorldArmyMoveTo(Army army, WorldPosition From, WorldPosition To)
		: base(army.Empire, EventWorldArmyMoveTo.Name, new object[0])
	{
		this.Army = army;
		this.From = From;
		this.To = To;
	}
}
