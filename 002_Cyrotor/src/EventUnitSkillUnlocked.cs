/// <summary>
/// Game event carrying a unit GUID, a skill name, and the skill level before and after. Unlike most
/// events here, every property has a public setter, so any code holding the event can change its
/// payload.
/// </summary>
public class EventUnitSkillUnlocked : Cyrotor.Unity.Event.GameEvent
{
	public GameEntityGUID UnitGuid { get; set; }
	public int OldUnitSkillLevel { get; set; }
	public int NewUnitSkillLevel { get; set; }
	public Cyrotor.StaticString UnitSkillName { get; set; }
	public static Cyrotor.StaticString Name = "EventUnitSkillUnlocked";

	public EventUnitSkillUnlocked(Cyrotor.Unity.Game.Empire empire, GameEntityGUID unitGuid, int oldUnitSkillLevel, int newUnitSkillLevel, Cyrotor.StaticString unitSkillName)
		: base(empire, EventUnitSkillUnlocked.Name, new object[0])
	{
		this.UnitGuid = unitGuid;
		this.OldUnitSkillLevel = oldUnitSkillLevel;
		this.NewUnitSkillLevel = newUnitSkillLevel;
		this.UnitSkillName = unitSkillName;
	}
}
