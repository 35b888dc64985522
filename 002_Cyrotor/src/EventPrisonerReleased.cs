/// <summary>
/// Hero event that stores the unit's GUID and the jailer empire's index; the unit must be non-null,
/// and only JailerEmpireIndex can be reassigned afterwards.
/// </summary>
public class EventPrisonerReleased : EventHeroBase
{
	public GameEntityGUID HeroGuid { get; private set; }
	public int JailerEmpireIndex { get; set; }
	public static Cyrotor.StaticString Name = "EventPrisonerReleased";
	public EventPrisonerReleased(Cyrotor.Unity.Game.Empire empire, Unit unit, int jailerEmpireIndex)
		: base(empire, unit, EventPrisonerReleased.Name)
	{
		this.HeroGuid = unit.GUID;
		this.JailerEmpireIndex = jailerEmpireIndex;
	}
}
