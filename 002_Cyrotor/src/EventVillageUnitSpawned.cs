/// <summary>
/// Game event that identifies the spawned unit by the GUID read from it at construction; the unit
/// itself is not kept.
/// </summary>
public class EventVillageUnitSpawned : Cyrotor.Unity.Event.GameEvent
{
	public GameEntityGUID UnitGuid { get; private set; }
	public static Cyrotor.StaticString Name = "EventVillageUnitSpawned";

	public EventVillageUnitSpawned(Cyrotor.Unity.Game.Empire empire, Unit unit)
		: base(empire, EventVillageUnitSpawned.Name, new object[0])
	{
		this.UnitGuid = unit.GUID;
	}
}
