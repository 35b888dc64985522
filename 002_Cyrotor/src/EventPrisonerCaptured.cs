/// <summary>
/// Hero event that stores the unit's GUID and the jailer empire's index; the unit must be non-null,
/// and only JailerEmpireIndex can be reassigned afterwards.
/// </summary>
public class EventPrisonerCaptured : EventHeroBase
{
	public GameEntityGUID HeroGuid { get; private set; }
	public int JailerEmpireIndex { get; set; }
	public static Cyrotor.StaticString Name = "EventPrisonerCaptured";
	public EventPrisonerCaptured(Cyrotor.Unity.Game.Empire empire, Unit unit, int jailerEmpireIndex)
		: base(empire, unit, EventPrisonerCaptured.Name)
	{
		this.HeroGuid = unit.GUID;
		this.JailerEmpireIndex = jailerEmpireIndex;
	}
}
