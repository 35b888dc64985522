/// <summary>
/// Round-up end event for the target side, carrying a single hero GUID and a single anti-spy result
/// where the initiator event carries arrays of each.
/// </summary>
public class EventRoundUpEndTarget : EventRoundUpEndBase
{
	public GameEntityGUID HeroGUID { get; private set; }
	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; private set; }
	public static Cyrotor.StaticString Name = "EventRoundUpEndTarget";

	public EventRoundUpEndTarget(Cyrotor.Unity.Game.Empire empire, GameEntityGUID targetedCity, GameEntityGUID heroGuid, DepartmentOfIntelligence.AntiSpyResult antiSpyResult)
		: base(empire, EventRoundUpEndTarget.Name, targetedCity)
	{
		this.HeroGUID = heroGuid;
		this.AntiSpyResult = antiSpyResult;
	}
}
