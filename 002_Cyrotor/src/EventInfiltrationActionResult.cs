/*
 * Game event reporting the outcome of an infiltration action to an empire. The constructor stores
 * the action and its anti-spy result, then, for a valid city GUID, looks up the acting empire's
 * spy on that city to record the hero's GUID and sets Suffered when the recipient differs from the
 * actor. A second overload chains to the first and adds a transferred resource amount.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventInfiltrationActionResult : GameEvent
{
	public EventInfiltrationActionResult(Cyrotor.Unity.Game.Empire empire, Empire actingEmpire, InfiltrationAction infiltrationAction, GameEntityGUID infiltratedCityGUID, DepartmentOfIntelligence.AntiSpyResult antiSpyResult) : base(empire, EventInfiltrationActionResult.Name, new object[0])
	{
		this.InfiltratedCityGUID = infiltratedCityGUID;
		// Starts at Zero so the hero GUID has a defined value when the city GUID is invalid or no
		// spy is found.
		this.InfiltratedHeroUnitGUID = GameEntityGUID.Zero;
		this.InfiltrationAction = infiltrationAction;
		this.AntiSpyResult = antiSpyResult;
		// For an invalid city GUID the spy lookup is skipped and Suffered keeps its default of
		// false.
		if (infiltratedCityGUID.IsValid)
		{
			// The spy is looked up in the acting empire's agency, not in the agency of the empire
			// receiving the event.
			DepartmentOfIntelligence agency = actingEmpire.GetAgency<DepartmentOfIntelligence>();
			Unit unit;
			InfiltrationProcessus.InfiltrationState infiltrationState;
			if (agency != null && agency.TryGetSpyOnGarrison(infiltratedCityGUID, out unit, out infiltrationState))
			{
				this.InfiltratedHeroUnitGUID = unit.GUID;
			}
			// For example, if empire B receives the event for an action by A, A != B, so Suffered
			// is true; when A receives it, false.
			this.Suffered = (actingEmpire != empire);
		}
	}

	/// <summary>
	/// Runs the main constructor first, then sets the amount; with the other overload it stays 0.
	/// </summary>
	public EventInfiltrationActionResult(Cyrotor.Unity.Game.Empire empire, Empire actingEmpire, InfiltrationAction infiltrationAction, GameEntityGUID infiltratedCityGUID, DepartmentOfIntelligence.AntiSpyResult antiSpyResult, float transferResourceAmount) : this(empire, actingEmpire, infiltrationAction, infiltratedCityGUID, antiSpyResult)
	{
		this.TransferResourceAmount = transferResourceAmount;
	}

	public static new StaticString Name = "EventInfiltrationActionResult";

	public DepartmentOfIntelligence.AntiSpyResult AntiSpyResult { get; private set; }

	public float TransferResourceAmount { get; private set; }

	public InfiltrationAction InfiltrationAction { get; private set; }

	public GameEntityGUID InfiltratedCityGUID { get; private set; }

	public GameEntityGUID InfiltratedHeroUnitGUID { get; private set; }

	public bool Suffered { get; set; }
}
