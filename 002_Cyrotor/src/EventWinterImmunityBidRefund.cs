/// <summary>
/// Game event carrying an orb amount as an int, stored as given with no sign or range check.
/// </summary>
public class EventWinterImmunityBidRefund : Cyrotor.Unity.Event.GameEvent
{
	public int OrbAmount { get; private set; }
	public static Cyrotor.StaticString Name = "EventWinterImmunityBidRefund";

	public EventWinterImmunityBidRefund(Cyrotor.Unity.Game.Empire empire, int orbAmount)
		: base(empire, EventWinterImmunityBidRefund.Name, new object[0])
	{
		this.OrbAmount = orbAmount;
	}
}
