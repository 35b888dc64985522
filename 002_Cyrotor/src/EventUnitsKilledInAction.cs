/// <summary>
/// Game event carrying an Encounter and the units killed in it; the list reference is kept rather
/// than copied, so later changes to the caller's list show through.
/// </summary>
public class EventUnitsKilledInAction : Cyrotor.Unity.Event.GameEvent
{
	public Encounter Encounter { get; private set; }
	public System.Collections.Generic.IList<Unit> UnitsKilledInAction { get; private set; }
	public static Cyrotor.StaticString Name = "EventUnitsKilledInAction";

	public EventUnitsKilledInAction(Cyrotor.Unity.Game.Empire empire, Encounter encounter, System.Collections.Generic.IList<Unit> unitsKilledInAction)
		: base(empire, EventUnitsKilledInAction.Name, new object[0])
	{
		this.Encounter = encounter;
		this.UnitsKilledInAction = unitsKilledInAction;
	}
}
