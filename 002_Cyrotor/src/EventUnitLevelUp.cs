/// <summary>
/// Game event that identifies a unit by the GUID read from it at construction, plus a Silent flag;
/// the unit must not be null.
/// </summary>
public class EventUnitLevelUp : Cyrotor.Unity.Event.GameEvent
{
	public static Cyrotor.StaticString Name = "EventUnitLevelUp";

	public GameEntityGUID UnitGuid { get; private set; }
	public bool Silent { get; private set; }

	public EventUnitLevelUp(Cyrotor.Unity.Game.Empire empire, Unit unit, bool silent)
		: base(empire, EventUnitLevelUp.Name, new object[0])
	{
		this.UnitGuid = unit.GUID;
		this.Silent = silent;
	}
}
