/*
 * Game event recording that a map boost was applied to an army, kept as the army's GUID plus the
 * boost definition.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMapBoostApplied : GameEvent
{
	public EventMapBoostApplied(Cyrotor.Unity.Game.Empire empire, GameEntityGUID armyGUID, MapBoostDefinition mapBoostDefinition) : base(empire, EventMapBoostApplied.Name, new object[0])
	{
		// The army is kept by GUID, so handlers must resolve it themselves.
		this.ArmyGUID = armyGUID;
		this.MapBoostDefinition = mapBoostDefinition;
	}

	public static new StaticString Name = "EventMapBoostApplied";

	public GameEntityGUID ArmyGUID { get; private set; }

	public MapBoostDefinition MapBoostDefinition { get; private set; }
}
