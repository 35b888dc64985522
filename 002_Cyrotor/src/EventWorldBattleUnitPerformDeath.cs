/// <summary>
/// Game event carrying the dead unit and its killer; it is addressed to the empire reached through
/// deathUnit.Garrison, so neither may be null.
/// </summary>
public class EventWorldBattleUnitPerformDeath : Cyrotor.Unity.Event.GameEvent
{
	public Unit DeathUnit { get; private set; }
	public Unit KillerUnit { get; private set; }
	public static Cyrotor.StaticString Name = "EventWorldBattleUnitPerformDeath";

	public EventWorldBattleUnitPerformDeath(Unit deathUnit, Unit killerUnit)
		: base(deathUnit.Garrison.Empire, EventWorldBattleUnitPerformDeath.Name, new object[0])
	{
		this.DeathUnit = deathUnit;
		this.KillerUnit = killerUnit;
	}
}
