/// <summary>
/// Game event carrying a count of teleported units; the count has a public setter and is not
/// range-checked.
/// </summary>
public class EventUnitsTeleported : Cyrotor.Unity.Event.GameEvent
{
	public int TeleportedCount { get; set; }
	public static Cyrotor.StaticString Name = "EventUnitsTeleported";

	public EventUnitsTeleported(Cyrotor.Unity.Game.Empire empire, int count)
		: base(empire, EventUnitsTeleported.Name, new object[0])
	{
		this.TeleportedCount = count;
	}
}
