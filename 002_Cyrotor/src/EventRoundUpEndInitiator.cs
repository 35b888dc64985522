/// <summary>
/// Round-up end event for the initiating side, carrying arrays of hero GUIDs and anti-spy results;
/// the array references are kept as passed, and nothing checks that their lengths match.
/// </summary>
public class EventRoundUpEndInitiator : EventRoundUpEndBase
{
	public GameEntityGUID[] HeroesGUIDs { get; private set; }
	public DepartmentOfIntelligence.AntiSpyResult[] AntiSpyResults { get; private set; }
	public static Cyrotor.StaticString Name = "EventRoundUpEndInitiator";

	public EventRoundUpEndInitiator(Cyrotor.Unity.Game.Empire empire, GameEntityGUID targetedCity, GameEntityGUID[] heroesGuids, DepartmentOfIntelligence.AntiSpyResult[] antiSpyResults)
		: base(empire, EventRoundUpEndInitiator.Name, targetedCity)
	{
		this.HeroesGUIDs = heroesGuids;
		this.AntiSpyResults = antiSpyResults;
	}
}
